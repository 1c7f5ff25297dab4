using System;
using System.Collections.Generic;
using Dalnoro.FeatureKit.Host;

namespace DalnoroMohaseb
{
    /// <summary>One menu command per feature in the build: its id, its caption and the feature it opens.</summary>
    public static class Commands
    {
        public static readonly IReadOnlyList<(string Id, string Caption, Func<IDalnoroFeature> Create)> All =
            new List<(string Id, string Caption, Func<IDalnoroFeature> Create)>
            {
                ("projectinfo", ProjectInfoFeature.Caption, () => new ProjectInfoFeature()),
                ("fdv", LanleVan.FloorDeflectionVibration.FdvFeature.Caption, () => new LanleVan.FloorDeflectionVibration.FdvFeature()),
                ("oac", LanleVan.OrthogonalAxialCheck.OacFeature.Caption, () => new LanleVan.OrthogonalAxialCheck.OacFeature()),
                ("settings", SettingsFeature.Caption, () => new SettingsFeature()),
            };
    }
}
