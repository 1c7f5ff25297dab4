/*
 * Holds serializable project data: named value objects, user and last-saved story dimension lists,
 * checklist items grouped by string key, a string-to-string report file map, an image path and
 * per-file settings lists. The constructors create empty collections. Fields marked optional with
 * a version number may be absent from older serialized data. FIND looks up a stored object by its
 * exact name.
 */
using Microsoft.VisualBasic.CompilerServices;
using System;
using System.Collections.Generic;

namespace KMDataBase
{
    [Serializable]
    public class CurrentFileSettings
    {
        public CurrentFileSettings()
        {
            DisabledLoadsForAj = new List<string>();
            MustRemoveLoadsForAj = new List<string>();
        }

        public List<string> DisabledLoadsForAj;
        public List<string> MustRemoveLoadsForAj;
    }

    [Serializable]
    public class KMData
    {
        public KMData()
        {
            CMCRDataBLL = new Dalnoro.BLL.CMCRDataBLL();
            ListOfUserStoryDimentionsBO = new List<Dalnoro.BO.StoryDimentionsBO>();
            ListOfLastSavedStoryDimentionsBO = new List<Dalnoro.BO.StoryDimentionsBO>();
            ListOfObjects = new List<MyObj>();
            ListOfUserObjects = new List<MyObj>();
            DictionayOfListOfChecklistItem = new Dictionary<string, List<ChecklistItem>>();
            ListOfReportFiles = new Dictionary<string, string>();
            CMCRDataBLL = new Dalnoro.BLL.CMCRDataBLL();
        }
        /// <summary>
        /// Fields tagged OptionalField may be missing from older serialized data. Deserialization
        /// does not run the constructor, so in that case these fields stay null and readers must
        /// check them before use.
        /// </summary>
        [System.Runtime.Serialization.OptionalField(VersionAdded = 5)] public Dalnoro.BLL.CMCRDataBLL CMCRDataBLL;
        [System.Runtime.Serialization.OptionalField(VersionAdded = 4)] public CurrentFileSettings CurrentFileSettings;
        [System.Runtime.Serialization.OptionalField(VersionAdded = 4)] public List<Dalnoro.BO.StoryDimentionsBO> ListOfUserStoryDimentionsBO;
        [System.Runtime.Serialization.OptionalField(VersionAdded = 4)] public List<Dalnoro.BO.StoryDimentionsBO> ListOfLastSavedStoryDimentionsBO;

        public List<MyObj> ListOfObjects;
        [System.Runtime.Serialization.OptionalField(VersionAdded = 3)] public List<MyObj> ListOfUserObjects;
        [System.Runtime.Serialization.OptionalField(VersionAdded = 3)] public Dictionary<string, List<ChecklistItem>> DictionayOfListOfChecklistItem;
        public Dictionary<string, string> ListOfReportFiles;
        public string ImagePath;


        /// <summary>
        /// Returns the first object in ListOfObjects whose Name matches ST by case-sensitive binary
        /// comparison. It returns null if the list is null or nothing matches. CompareString treats
        /// a null string as empty, so a null ST matches an empty Name.
        /// </summary>
        public MyObj FIND(string ST)
        {
            if (this == null) return null;
            if (ListOfObjects == null) return null;
            foreach (MyObj Obj in ListOfObjects)
                if (Operators.CompareString(ST, Obj.Name, false) == 0)
                    return Obj;
            return null;
        }

        [Serializable]
        public class MyObj
        {
            public string Name;
            public bool IsOnPrint;
            public string LableName;
            public string value;

            [System.Runtime.Serialization.OptionalField(VersionAdded = 2)] public bool valueIsListofString;
            [System.Runtime.Serialization.OptionalField(VersionAdded = 2)] public System.Collections.Generic.List<string> ListValue;
        }

        [Serializable]
        public class ChecklistItem
        {
            public string Name;
            public string LableName;
            public string value;
            public string Description;
            public bool IsOnPrint;
        }
    }
}
