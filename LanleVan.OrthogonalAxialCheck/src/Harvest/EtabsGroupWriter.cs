using System;
using System.Collections.Generic;
using System.Linq;

namespace LanleVan.OrthogonalAxialCheck.Harvest
{
    /// <summary>
    /// Writes the checked columns into a named frame group in the model.
    ///
    /// The group is deleted and recreated rather than appended to, so a
    /// second run leaves the same membership.
    /// </summary>
    public static class EtabsGroupWriter
    {
        /// <summary>The name of the group written to the model.</summary>
        public const string GroupName = "Columns-100-30";

        /// <summary>
        /// Frame objects only. Returns the number of frames assigned.
        /// </summary>
        public static int Write(ETABSv1.cSapModel sap, IEnumerable<string> frameNames, string groupName = GroupName)
        {
            if (sap == null) throw new ArgumentNullException("sap");
            if (frameNames == null) throw new ArgumentNullException("frameNames");

            // Each frame name is assigned once.
            var names = frameNames.Where(n => !string.IsNullOrEmpty(n)).Distinct(System.StringComparer.Ordinal).ToList();

            // Deleting first drops any earlier membership; the return code is ignored because the
            // group may not exist yet.
            sap.GroupDef.Delete(groupName);
            int ret = sap.GroupDef.SetGroup(groupName, -1, true, true, true, true, true, true, true, true, false, false, true);
            if (ret != 0) throw new System.InvalidOperationException("ETABS GroupDef.SetGroup(" + groupName + ") returned " + ret);

            // Counts only frames whose assignment succeeded; the first failure throws, leaving the
            // frames before it already assigned.
            int assigned = 0;
            foreach (var name in names)
            {
                ret = sap.FrameObj.SetGroupAssign(name, groupName, false, ETABSv1.eItemType.Objects);
                if (ret != 0) throw new System.InvalidOperationException("ETABS FrameObj.SetGroupAssign(" + name + ") returned " + ret);
                assigned++;
            }
            return assigned;
        }

        /// <summary>The frame objects assigned to the group; empty when the group cannot be read.</summary>
        public static List<string> Members(ETABSv1.cSapModel sap, string groupName = GroupName)
        {
            if (sap == null) throw new ArgumentNullException("sap");
            int count = 0;
            int[] types = Array.Empty<int>();
            string[] names = Array.Empty<string>();
            // A nonzero return, such as for a missing group, yields an empty list rather than an
            // exception.
            int ret = sap.GroupDef.GetAssignments(groupName, ref count, ref types, ref names);
            var members = new List<string>();
            if (ret != 0) return members;
            // Object type 2 is a frame object.
            for (int i = 0; i < count; i++) if (types[i] == 2) members.Add(names[i]);
            return members;
        }
    }
}
