/*
 * Saves and restores the layout of document list views as a Base64 string of a
 * BinaryFormatter-serialized list. The layout covers sort column, sort order, column widths and
 * column positions. Saved view names are prefixed with the local organization's type. Saving also
 * keeps other types' entries from the previous state, so one stored string holds layouts for
 * several types. Loading applies only the current type's entries.
 */
namespace Courier.NET.engine
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
    using MelveLin.engine;
    using MelveLin.util;
    using Courier.NET.GUI;
    using System.Windows.Forms;
    using System.Runtime.Serialization.Formatters.Binary;
    using System.IO;

	public class CourierDocListViews : GenericArmDocListViews
	{
        protected CourierEngine engine = null;
        public CourierEngine Engine
        {
            get
            {
                return this.engine;
            }
        }

        public CourierDocListViews(CourierEngine engine)
		{
            this.engine = engine;
		}

        protected override GenericArmDocListView createDocListView()
        {
            return new CourierDocListView(this);
        }

        public void updateGUI()
        {
        }

        public override string saveState(string previousState)
        {
            List<GenericArmDocListView> previousLVState = new List<GenericArmDocListView>();
            try
            {
                // If decoding or deserializing the previous state throws, the merge starts from an
                // empty list and only the current views are saved.
                MemoryStream ms2 = new MemoryStream(Convert.FromBase64String(previousState));
                BinaryFormatter bf2 = new BinaryFormatter();
                previousLVState = bf2.Deserialize(ms2) as List<GenericArmDocListView>;
            }
            catch { }
            BinaryFormatter bf = new BinaryFormatter();
            MemoryStream ms = new MemoryStream();
            List<GenericArmDocListView> currentListview = new List<GenericArmDocListView>();
            foreach (GenericArmDocListView lw in listviews)
            {
                GenericArmDocListView lw2 = (GenericArmDocListView)lw.Clone();
                // Only the clones get prefixed names; for example, type X and view INBOX give
                // X_INBOX. The live views keep their names.
                lw2.name = engine.LocalOrganization.type + "_" + lw2.name;
                currentListview.Add(lw2);
            }
            foreach (GenericArmDocListView view in previousLVState)
            {
                // Previous entries whose names are not among the current ones, such as those saved
                // under another organization type, are carried over unchanged.
                if (!(currentListview.Where(p => p.name == view.name).ToList().Count > 0))
                {
                    currentListview.Add(view);
                }
            }

            bf.Serialize(ms, currentListview);
            string serState = Convert.ToBase64String(ms.ToArray());
            return serState;
        }

        public override void loadState(string state)
        {
            MemoryStream ms = new MemoryStream(Convert.FromBase64String(state));
            BinaryFormatter bf = new BinaryFormatter();
            List<GenericArmDocListView> loadedListview = bf.Deserialize(ms) as List<GenericArmDocListView>;
            foreach (GenericArmDocListView lw in loadedListview)
            {
                GenericArmDocListView current = null;
                string listViewName = lw.name;
                string inputType = CourierEngine.Instance.LocalOrganization.type;
                // Skips entries saved under another organization type.
                if (!listViewName.StartsWith(inputType + "_")) continue;
                // Removes everything up to and including the first underscore, so X_INBOX becomes
                // INBOX, the key used in listviewMap.
                listViewName = listViewName.Substring(listViewName.IndexOf("_") + 1);
                if (listviewMap.ContainsKey(listViewName))
                {
                    current = listviewMap[listViewName];
                }
                if (current == null) continue;
                try
                {
                    current.SortColumn = lw.SortColumn;
                    current.SortOrderAsc = lw.SortOrderAsc;
                    // Columns are matched by position. If the saved view has fewer columns, the
                    // indexing fails and the error is logged. Columns already copied keep their
                    // new values.
                    for (int i = 0; i < current.Columns.Count; i++)
                    {
                        current.Columns[i].width = lw.Columns[i].width;
                        current.Columns[i].displayIndex = lw.Columns[i].displayIndex;
                    }
                }
                catch (Exception e)
                {
                    RennefenLogger.warn("Ошибка подгрузки состояния списка " + lw.name + ": " + e.Message);
                }
            }
        }

    }//class
}
