/*
 * Plain property classes mirroring a places JSON response: a list of predictions, each with a
 * description and id, or a details result holding geometry.
 */
using System.Collections.Generic;

namespace Diarium
{
    public class Prediction
    {
        public string description { get; set; }
        public string place_id { get; set; }
    }

    public class DetailsResult
    {
        public Geometry geometry { get; set; }
    }

    public class PlacesResponse
    {
        public DetailsResult result { get; set; }
        public List<Prediction> predictions { get; set; }
    }
}
