/*
 * Checks a new KMData's starting state and its FIND lookup. Names must match exactly, including
 * case. Among duplicate names, the first entry in list order is returned. A null list gives null
 * instead of an exception.
 */
using System.Collections.Generic;
using KMDataBase;
using Xunit;

namespace Tests.Parts
{
    public class KMDataTests
    {
        [Fact]
        public void NewRecordHasEmptyListsAndFindTakesTheFirstExactMatch()
        {
            var data = new KMData();
            Assert.Empty(data.ListOfObjects);
            Assert.Empty(data.ListOfUserObjects);
            Assert.NotNull(data.CMCRDataBLL);
            Assert.Null(data.CurrentFileSettings);

            var first = new KMData.MyObj { Name = "Owner", value = "a" };
            data.ListOfObjects.Add(new KMData.MyObj { Name = "Site", value = "s" });
            data.ListOfObjects.Add(first);
            data.ListOfObjects.Add(new KMData.MyObj { Name = "Owner", value = "b" });

            // Two entries are named "Owner"; the one added first is returned.
            Assert.Same(first, data.FIND("Owner"));
            Assert.Null(data.FIND("owner"));
            Assert.Null(data.FIND("Nobody"));
        }

        [Fact]
        public void FindOnANullListGivesNull()
        {
            var data = new KMData { ListOfObjects = null };
            Assert.Null(data.FIND("Owner"));
        }
    }
}
