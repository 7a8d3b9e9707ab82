/*
 * Supplies folder filter plugins and tree folder plugins to the generic folder layer by passing
 * each lookup to the Courier engine's plugin manager.
 */
using Courier.NET.DB;
using MelveLin.engine;
using MelveLin.DB;
using System.Data.SqlClient;
using MelveLin.GUI;
using Courier.NET.GUI;
using Courier.NET.VisualComponents;

namespace Courier.NET.engine
{
    public class CourierFolders : GenericArmFolders
    {
        public CourierFolders(GenericArmEngine engine)
            : base(engine) { }


        /// <summary>
        /// Requires Engine to be a CourierEngine. For any other engine type the as-cast gives null,
        /// and the member access then throws.
        /// </summary>
        public override MelveLin.engine.IFilterPlugin getFolderFilterPlugin(string filterName)
        {
            return (Engine as CourierEngine).PluginsManager.getFolderFilterPlugin(filterName);
        }

        /// <summary>
        /// Uses the same delegation as the filter lookup, and the string is passed through
        /// unchanged as the tree folder plugin name.
        /// </summary>
        public override MelveLin.engine.ITreeFolderPlugin getTreeFolderPlugin(string filterName)
        {
            return (Engine as CourierEngine).PluginsManager.getTreeFolderPlugin(filterName);
        }

    


    }

}
