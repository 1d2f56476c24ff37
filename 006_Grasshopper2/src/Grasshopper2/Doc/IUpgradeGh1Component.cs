using Grasshopper2.Interop;
using System;

namespace Grasshopper2.Doc
{
    /// <summary>
    /// Upgrades GH1 object and emits it as one or more GH2 objects. The index
    /// of output parameters should match that of GH1. 
    /// </summary>
    public interface IUpgradeGh1Component
    {
        /// <summary>
        /// The GH1 Id that this class upgrades. 
        /// </summary>
        Guid Grasshopper1Id { get; }

        /// <summary>
        /// Converts upgrade request into either a wrapper or a component. 
        /// </summary>
        IDocumentObject Upgrade(IGH_Component component);
    }

    /// <summary>
    /// Upgrades GH1 object and emits it as one or more GH2 objects. The index
    /// of output parameters should match that of GH1. 
    /// </summary>
    public interface IUpgradeGh1Object
    {
        /// <summary>
        /// The GH1 Id that this class upgrades. 
        /// </summary>
        Guid Grasshopper1Id { get; }

        /// <summary>
        /// Converts upgrade request into either a wrapper or a component. 
        /// </summary>
        IDocumentObject Upgrade(IGH_DocumentObject docObject);
    }

    /// <summary>
    /// Upgrades GH1 parameter and emits it as one or more GH2 parameters. The index
    /// of output parameters should match that of GH1. 
    /// </summary>
    public interface IUpgradeGh1Parameter
    {
        /// <summary>
        /// The GH1 Id that this class upgrades. 
        /// </summary>
        Guid Grasshopper1Id { get; }

        /// <summary>
        /// Converts upgrade request into either a wrapper or a parameter. 
        /// </summary>
        IDocumentObject Upgrade(IGH_Param parameter);
    }
}
