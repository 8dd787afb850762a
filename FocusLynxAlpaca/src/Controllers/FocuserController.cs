/*
 * Serves the Alpaca focuser device API by turning each HTTP call under
 * api/v1/focuser/{device_number} into one read, write or command on an IFocuser. Every action
 * wraps its member call in a lambda and hands it to Answer. Answer finds the focuser through
 * DeviceManager, runs the lambda, maps any thrown exception to an Alpaca error number and stamps
 * the client and server transaction IDs on the result. Getters answer with a typed value response,
 * while setters and commands answer with an empty MethodResponse. AuthorizationFilter runs before
 * every action, so when authentication is required an unauthorised request never reaches Answer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using ASCOM.Alpaca.Responses;
using Jalrobex.Interfaces;
using Microsoft.AspNetCore.Mvc;

namespace FocusLynx.Alpaca.Controllers
{
    /// <summary>
    /// This class deals with the Alpaca device API of a focuser, 'api/v1/focuser/{device_number}/'
    /// http requests. Each request goes to the focuser DeviceManager.GetFocuser gives for the
    /// device number; GET parameters come in the query, PUT parameters in the form.
    /// </summary>
    [ServiceFilter(typeof(AuthorizationFilter))]
    [ApiController]
    [Route("api/v1/focuser/{device_number}")]
    public class FocuserController : Controller
    {
        #region Common members

        /// <summary>
        /// ClientTransactionID defaults to 0 when a request omits it, and Answer echoes whatever
        /// value was bound. ASP.NET Core matches query and form keys to parameter names without
        /// regard to case, so a key written as clienttransactionid binds as well.
        /// </summary>
        [HttpPut("action")]
        public IActionResult Action(int device_number, [FromForm] string Action, [FromForm] string Parameters, [FromForm] int ClientID = -1, [FromForm] uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new StringResponse { Value = f.Action(Action, Parameters) });
        }

        [HttpPut("commandblind")]
        public IActionResult CommandBlind(int device_number, [FromForm] string Command, [FromForm] string Raw, [FromForm] int ClientID = -1, [FromForm] uint ClientTransactionID = 0)
        {
            // Raw arrives as a string and is parsed inside the lambda, so a bad value becomes an
            // Alpaca error in a 200 answer rather than the automatic 400 that [ApiController]
            // gives a failed bool binding. For example, "True" or "false" parse in any letter
            // case, while "1" throws FormatException and gets 0x401.
            return Answer(device_number, ClientTransactionID, f => { f.CommandBlind(Command, bool.Parse(Raw)); return new MethodResponse(); });
        }

        [HttpPut("commandbool")]
        public IActionResult CommandBool(int device_number, [FromForm] string Command, [FromForm] string Raw, [FromForm] int ClientID = -1, [FromForm] uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new BoolResponse { Value = f.CommandBool(Command, bool.Parse(Raw)) });
        }

        [HttpPut("commandstring")]
        public IActionResult CommandString(int device_number, [FromForm] string Command, [FromForm] string Raw, [FromForm] int ClientID = -1, [FromForm] uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new StringResponse { Value = f.CommandString(Command, bool.Parse(Raw)) });
        }

        [HttpGet("connected")]
        public IActionResult Connected(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new BoolResponse { Value = f.Connected });
        }

        /// <summary>
        /// A disconnect is ignored while DeviceManager.PreventDisconnects is on, so that one client
        /// cannot drop the hub that other clients share.
        /// </summary>
        [HttpPut("connected")]
        public IActionResult Connected(int device_number, [FromForm] string Connected, [FromForm] int ClientID = -1, [FromForm] uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f =>
            {
                // Connected is parsed before PreventDisconnects is consulted, so "yes" fails with
                // 0x401 either way. A connect always reaches the focuser. A disconnect that is
                // held back still gets an ordinary success answer with ErrorNumber 0, so the
                // client cannot tell that it was ignored.
                var connect = bool.Parse(Connected);
                if (connect || !DeviceManager.PreventDisconnects()) f.Connected = connect;
                return new MethodResponse();
            });
        }

        [HttpGet("description")]
        public IActionResult Description(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new StringResponse { Value = f.Description });
        }

        [HttpGet("driverinfo")]
        public IActionResult DriverInfo(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new StringResponse { Value = f.DriverInfo });
        }

        [HttpGet("driverversion")]
        public IActionResult DriverVersion(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new StringResponse { Value = f.DriverVersion });
        }

        [HttpGet("interfaceversion")]
        public IActionResult InterfaceVersion(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            // InterfaceVersion is a short and widens to int here without loss.
            return Answer(device_number, ClientTransactionID, f => new IntResponse { Value = f.InterfaceVersion });
        }

        [HttpGet("name")]
        public IActionResult Name(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new StringResponse { Value = f.Name });
        }

        [HttpGet("supportedactions")]
        public IActionResult SupportedActions(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new StringListResponse { Value = f.SupportedActions });
        }

        #endregion

        #region Focuser members

        [HttpGet("absolute")]
        public IActionResult Absolute(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new BoolResponse { Value = f.Absolute });
        }

        [HttpGet("ismoving")]
        public IActionResult IsMoving(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new BoolResponse { Value = f.IsMoving });
        }

        [HttpGet("maxincrement")]
        public IActionResult MaxIncrement(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new IntResponse { Value = f.MaxIncrement });
        }

        [HttpGet("maxstep")]
        public IActionResult MaxStep(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new IntResponse { Value = f.MaxStep });
        }

        [HttpGet("position")]
        public IActionResult Position(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new IntResponse { Value = f.Position });
        }

        [HttpGet("stepsize")]
        public IActionResult StepSize(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new DoubleResponse { Value = f.StepSize });
        }

        [HttpGet("tempcomp")]
        public IActionResult TempComp(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new BoolResponse { Value = f.TempComp });
        }

        [HttpPut("tempcomp")]
        public IActionResult TempComp(int device_number, [FromForm] string TempComp, [FromForm] int ClientID = -1, [FromForm] uint ClientTransactionID = 0)
        {
            // TempComp on the focuser is set only after the text parses, so a bad value leaves the
            // focuser's state as it was and answers 0x401.
            return Answer(device_number, ClientTransactionID, f => { f.TempComp = bool.Parse(TempComp); return new MethodResponse(); });
        }

        [HttpGet("tempcompavailable")]
        public IActionResult TempCompAvailable(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new BoolResponse { Value = f.TempCompAvailable });
        }

        [HttpGet("temperature")]
        public IActionResult Temperature(int device_number, int ClientID = -1, uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => new DoubleResponse { Value = f.Temperature });
        }

        [HttpPut("halt")]
        public IActionResult Halt(int device_number, [FromForm] int ClientID = -1, [FromForm] uint ClientTransactionID = 0)
        {
            return Answer(device_number, ClientTransactionID, f => { f.Halt(); return new MethodResponse(); });
        }

        [HttpPut("move")]
        public IActionResult Move(int device_number, [FromForm] string Position, [FromForm] int ClientID = -1, [FromForm] uint ClientTransactionID = 0)
        {
            // Position is parsed with the invariant culture, so "2500" moves to 2500 whatever the
            // server's locale. "2,500" or "1.5" throws FormatException and answers 0x401.
            // "3000000000" overflows int and throws OverflowException, which ErrorNumber does not
            // match, so it answers 0x500.
            return Answer(device_number, ClientTransactionID, f => { f.Move(int.Parse(Position, CultureInfo.InvariantCulture)); return new MethodResponse(); });
        }

        #endregion

        /// <summary>
        /// Runs the call on the device's focuser and answers with its response, or with the
        /// Alpaca error number and message of what it threw. An unknown device number gets 400.
        /// </summary>
        private IActionResult Answer(int device_number, uint ClientTransactionID, Func<IFocuser, Response> call)
        {
            IFocuser focuser;
            try
            {
                // Only a KeyNotFoundException from this lookup becomes a bare 400 with a text
                // body, not an Alpaca JSON answer. The call is never run for such a device number.
                focuser = DeviceManager.GetFocuser(device_number);
            }
            catch (KeyNotFoundException)
            {
                return BadRequest($"Focuser {device_number} does not exist on this server.");
            }

            Response response;
            try
            {
                // Every parse and focuser member runs inside this call, so whatever they throw
                // lands in the catch below rather than escaping the action.
                response = call(focuser);
            }
            catch (Exception ex)
            {
                // An error answer is always a MethodResponse, so a failed getter's reply has no
                // Value field. It still goes out as HTTP 200, with the failure carried only in
                // ErrorNumber and ErrorMessage.
                response = new MethodResponse { ErrorNumber = ErrorNumber(ex), ErrorMessage = ex.Message };
            }
            // The transaction IDs are stamped after success and failure alike, so the lambdas need
            // not set them. A request with ClientTransactionID 42 gets 42 back even when its call
            // throws.
            response.ClientTransactionID = ClientTransactionID;
            response.ServerTransactionID = ServerManager.ServerTransactionID;
            return Ok(response);
        }

        /// <summary>
        /// The Alpaca error numbers: not implemented 0x400, invalid value 0x401, invalid
        /// operation 0x40B, anything else 0x500.
        /// </summary>
        private static int ErrorNumber(Exception ex)
        {
            // Matching goes by type, so subclasses fall into their base type's case.
            // ArgumentNullException and ArgumentOutOfRangeException give 0x401 (1025), and
            // ObjectDisposedException, an InvalidOperationException, gives 0x40B (1035).
            // OverflowException, an ArithmeticException, falls to 0x500 (1280), and
            // NotImplementedException gives 0x400 (1024).
            switch (ex)
            {
                case NotImplementedException _:
                    return 0x400;
                case ArgumentException _:
                case FormatException _:
                    return 0x401;
                case InvalidOperationException _:
                    return 0x40B;
                default:
                    return 0x500;
            }
        }
    }
}
