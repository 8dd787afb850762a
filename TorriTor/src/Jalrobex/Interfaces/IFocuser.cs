using System.Collections.Generic;

namespace Jalrobex.Interfaces
{
    /// <summary>
    /// A focuser as the Alpaca device API sees it: the common device members and the focuser
    /// members.
    /// </summary>
    public interface IFocuser
    {
        /// <summary>
        /// Runs a named action with its parameters and returns its answer.
        /// </summary>
        string Action(string actionName, string actionParameters);

        void CommandBlind(string Command, bool Raw = false);

        bool CommandBool(string Command, bool Raw = false);

        string CommandString(string Command, bool Raw = false);

        bool Connected { get; set; }

        string Description { get; }

        string DriverInfo { get; }

        string DriverVersion { get; }

        short InterfaceVersion { get; }

        string Name { get; }

        IList<string> SupportedActions { get; }

        bool Absolute { get; }

        bool IsMoving { get; }

        int MaxIncrement { get; }

        int MaxStep { get; }

        int Position { get; }

        double StepSize { get; }

        bool TempComp { get; set; }

        bool TempCompAvailable { get; }

        double Temperature { get; }

        void Halt();

        void Move(int Position);
    }
}
