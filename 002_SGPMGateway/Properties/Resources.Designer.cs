namespace SGPMgateway.Properties
{
    /// <summary>
    /// Recursos del gateway (Resources.resx)
    /// </summary>
    internal class Resources
    {
        private static global::System.Resources.ResourceManager resourceMan;

        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new global::System.Resources.ResourceManager("SGPMgateway.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Icono de la bandeja del sistema
        /// </summary>
        internal static global::System.Drawing.Icon sgpm_gateway
        {
            get
            {
                return (global::System.Drawing.Icon)ResourceManager.GetObject("sgpm_gateway");
            }
        }
    }
}
