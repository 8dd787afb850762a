/*
 * Accepts a login when the username matches the stored one exactly and Hash.Validate accepts the
 * password.
 */
using System.Threading.Tasks;

namespace FocusLynx.Alpaca {
    public class UserService : IUserService
    {
        public async Task<bool> Authenticate(string username, string password) {
            return await Task<bool>.Run(() => { return username == ServerSettings.Default.Username && Hash.Validate(ServerSettings.Default.Password, password); });
        }
    }
}
