namespace VectorComponents.Graphs.Geodata
{
    // A location on the map, e.g. an origin or destination.
    internal sealed class ResolvedLocation
    {
        public RoadCountry Country;
        public (double X, double Y) Location;
        public string Name;
        public string Reason;      // how the location was found, for the status output
        /// <summary>
        /// Null when no search provider applies.
        /// </summary>
        public (string Provider, string UrlFormat)? SearchSource;
    }
}
