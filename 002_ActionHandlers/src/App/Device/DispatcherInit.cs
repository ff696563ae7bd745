namespace App.Device
{
    internal partial class Dispatcher
    {
        /// <summary>
        /// Connects to the engine's services; their wrappers reach it through NativeApi. Called
        /// again after a failed start (which drops the settings objects), it attaches the new
        /// settings objects to the same store.
        /// </summary>
        public static void Initialize()
        {
            if (instance == null)
            {
                instance = new Dispatcher(new Commands.DeviceCommands(), new App.Shell.DeviceStatusProvider(), new Platform2.PlatformChecker(), new App.Process.DeviceDirectory(), new global::Platform.PlatformHelper(), new App.Process.DirectoryScanner());
            }
            else
            {
                instance.AttachSettings();
            }
        }
    }
}
