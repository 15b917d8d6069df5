/*
 * Starts the updater by setting up logging first, so that a malformed argument can be logged, then
 * parses the arguments and shows the update window.
 */
using System;
using System.Windows;
using GOUpdate.Entity;
using GroupOffice.Util;

namespace GOUpdate
{
    /// <summary>
    /// GOUpdate 시작: 로거, 인자("importance|version|downURL|deviceType|serverUrl") 해석, 업데이트 창
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Logger.initLogger();

            UpdateArgEntity updateArg;
            try
            {
                updateArg = UpdateArgEntity.GetArgToUpdateArgEntity(e.Args);
            }
            catch (IndexOutOfRangeException ex)
            {
                Logger.writeError("App/OnStartup wrong argument " + ex.Message);
                // No window has been opened yet, so the application must be shut down explicitly;
                // under the default shutdown mode it would otherwise keep running.
                Shutdown();
                return;
            }

            new UpdateWindow(updateArg).Show();
        }
    }
}
