/*
 * Contract for the plugin session: a state value that can be changed, the active user, password
 * and token, available portals, token validation, disconnecting, and dialog gating.
 */
using System.Collections.Generic;
using sydeTro.RevitPlugin.Model.Portals;

namespace sydeTro.RevitPlugin.States {
    internal interface IApplicationState {
        ApplicationState.ApplicationStateState State { get; }
        void ChangeState(ApplicationState.ApplicationStateState state);
        void Disconnect();
        bool CanOpenDialog();
        void OpenPlugin();
        string ActiveUser { get; }
        string ActivePassword { get; }
        IEnumerable<Portal> AvailablePortals { get; }
        AccessToken ActiveToken { get; }
        bool ValidateToken();
    }
}
