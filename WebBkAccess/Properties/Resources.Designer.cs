namespace WebBkAccess.Properties
{
    /// <summary>
    /// Resources.resx のアイコンを型付きで返す。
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
                    resourceMan = new global::System.Resources.ResourceManager("WebBkAccess.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static global::System.Drawing.Icon CG2000
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("CG2000"); }
        }

        internal static global::System.Drawing.Icon CGBK
        {
            get { return (global::System.Drawing.Icon)ResourceManager.GetObject("CGBK"); }
        }
    }
}
