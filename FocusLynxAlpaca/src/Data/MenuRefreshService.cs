/*
 * Calling Changed runs each OnChange subscriber, and nothing happens when there are none.
 */
using System;

namespace FocusLynx.Alpaca.Data
{
    public class MenuRefreshService
    {
        public event Action OnChange;

        public void Changed()
        {
            NotifyStateChanged();
        }

        private void NotifyStateChanged() 
        {
            OnChange?.Invoke(); 
        }
    }
}
