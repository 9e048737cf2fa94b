using System;

namespace ILRuntime.Runtime.Generated
{
    /// <summary>
    /// Marked unsafe to match the binding classes it calls, whose handlers work on raw interpreter
    /// stack pointers.
    /// </summary>
    unsafe class CLRBindings
    {
        /// <summary>
        /// Initialize the CLR binding, please invoke this AFTER CLR Redirection registration
        /// </summary>
        public static void Initialize(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
            // Each Register call finds its members by reflection using exact names and parameter
            // types. If a host member is renamed or its signature changes, GetMethod or GetField
            // returns null for that entry, so keep these classes in step with the host assemblies.
            // The com.selsatix.starter bindings cover the launcher's own host types: the start
            // config, the platform bridge, texture helpers and the UI path spline. Scripts reach
            // the app only through the members registered for them.
            com_selsatix_starter_Starter_Binding.Register(app);
            com_selsatix_starter_StartConfig_Binding.Register(app);
            com_selsatix_starter_IPlatform_Binding.Register(app);
            com_selsatix_starter_TextureTools_Binding.Register(app);
            DG_Tweening_DOTween_Binding.Register(app);
            // UIPath exposes its spline through the Spline property. CatmullRomSpline is
            // registered right after so scripts can evaluate the spline it returns.
            com_selsatix_starter_UIPath_Binding.Register(app);
            com_selsatix_starter_CatmullRomSpline_Binding.Register(app);
        }

        /// <summary>
        /// Release the CLR binding, please invoke this BEFORE ILRuntime Appdomain destroy
        /// </summary>
        public static void Shutdown(ILRuntime.Runtime.Enviorment.AppDomain app)
        {
        }
    }
}
