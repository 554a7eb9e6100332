namespace Cylevo.InterMap
{
    /// <summary>
    /// Class that represents a spatial feature with its corresponding thematic layer.
    /// </summary>
    public class ThematicObject
    {
        /// <summary>
        /// Pairs a feature with its thematic layer; both references are fixed at construction and
        /// exposed read-only.
        /// </summary>
        private MapObject _MapObject;
        private ThematicLayer _ThematicLayer;

        /// <summary>
        /// Neither argument is checked, so either property may return null if null was passed in.
        /// </summary>
        public ThematicObject(MapObject mapObject, ThematicLayer thematicLayer)
        {
            _MapObject = mapObject;
            _ThematicLayer = thematicLayer;
        }

        /// <summary>
        /// The normal spatial feature object.
        /// </summary>
        public MapObject MapObject
        {
            get
            {
                return _MapObject;
            }
        }

        /// <summary>
        /// ThematicLayer object that corresponds to the feature in this ThematicObject instance.
        /// </summary>
        public ThematicLayer ThematicLayer
        {
            get
            {
                return _ThematicLayer;
            }
        }
    }
}
