namespace Dalnoro.BLL
{
    /// <summary>
    /// The model the start (cPlugin.Main) keeps; GetListOfStories.Read() and CentersofMassandRigidity.Read() read it.
    /// </summary>
    public static class CurrentModel
    {
        public static ETABSv1.cSapModel SapModel { get; set; }
    }
}
