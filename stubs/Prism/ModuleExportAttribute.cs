// Stand-in for Prism 4's MEF extensions (Microsoft.Practices.Prism.MefExtensions.Modularity.ModuleExportAttribute).
namespace Microsoft.Practices.Prism.MefExtensions.Modularity
{
    using System;
    using System.ComponentModel.Composition;

    /// <summary>
    /// Exports a module class to MEF under its own type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class ModuleExportAttribute : ExportAttribute
    {
        /// <summary>
        /// Exports the module type given.
        /// </summary>
        public ModuleExportAttribute(Type moduleType)
            : base(moduleType)
        {
        }
    }
}
