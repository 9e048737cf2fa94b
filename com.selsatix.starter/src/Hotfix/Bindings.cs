namespace Hotfix {
    /// <summary>
    /// Binds the host to the script domain once the dlls are loaded: the generated CLR bindings
    /// register the host members that scripts call.
    /// </summary>
    public class Bindings {
        public static void Bind(ILRuntime.Runtime.Enviorment.AppDomain app) {
            ILRuntime.Runtime.Generated.CLRBindings.Initialize(app);
        }
    }
}
