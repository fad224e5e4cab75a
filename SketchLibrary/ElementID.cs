/*
 * Hands out sequential integer IDs for sketch elements through one shared, lazily created instance
 * reached via Instance. Each element kind has its own counter, so line, point, area, grid and
 * elevation IDs are numbered independently. Reading a property both advances its counter and
 * returns the new value. Writing a property sets the counter, and numbering continues from there.
 */
namespace SketchLibrary
{
    public class ElementID
    {
        private static ElementID _Instance;
        /// <summary>
        /// Created on first read. The constructor is private, so this is the only way to get an
        /// ElementID, and all callers share one set of counters.
        /// </summary>
        public static ElementID Instance
        {
            get {
                if (_Instance == null)
                    _Instance = new ElementID();
                return _Instance; 
            }
        }

        private int _LineID = 0;
        /// <summary>
        /// Every get consumes an ID: starting from 0 the first read returns 1 and the next returns
        /// 2. Even a read made only to inspect the value moves the counter on.
        /// </summary>
        public int LineID
        {
            get {
                _LineID++;
                return _LineID;
            }
            // Setting 10 makes the next read return 11. After existing elements are loaded, the
            // counter can be set to the largest ID in use so new reads do not repeat it.
            set {
                _LineID = value; 
            }
        }

        private int _OriginalPointID = 0;
        public int OriginalPointID
        {
            get {
                _OriginalPointID++;
                return _OriginalPointID; 
            }
            set {
                _OriginalPointID = value; 
            }
        }

        private int _InterpolatedPointID = 0;
        public int InterpolatedPointID
        {
            get
            {
                _InterpolatedPointID++;
                return _InterpolatedPointID;
            }
            set
            {
                _InterpolatedPointID = value;
            }
        }

        private int _AreaID = 0;
        public int AreaID
        {
            get
            {
                _AreaID++;
                return _AreaID;
            }
            set
            {
                _AreaID = value;
            }
        }

        /// <summary>
        /// Area, merged and imported grids each have separate node and grid counters, so a node and
        /// a grid can carry the same number.
        /// </summary>
        private int _AreaGridNodeID=0;
        public int AreaGridNodeID
        {
            get {
                _AreaGridNodeID++;
                return _AreaGridNodeID; 
            }
            set {
                _AreaGridNodeID = value; 
            }
        }

        private int _AreaGridID=0;
        public int AreaGridID
        {
            get {
                _AreaGridID++;
                return _AreaGridID; 
            }
            set {
                _AreaGridID = value; 
            }
        }

        private int _MergedGridNodeID = 0;
        public int MergedGridNodeID
        {
            get {
                _MergedGridNodeID++;
                return _MergedGridNodeID; 
            }
            set {
                _MergedGridNodeID = value; 
            }
        }

        private int _MergedGridID = 0;
        public int MergedGridID
        {
            get {
                _MergedGridID++;
                return _MergedGridID; 
            }
            set {
                _MergedGridID = value; 
            }
        }

        private int _ElevationID = 0;
        public int ElevationID
        {
            get {
                _ElevationID++;
                return _ElevationID; 
            }
            set {
                _ElevationID = value; 
            }
        }

        private int _ImportedGridNodeID = 0;
        public int ImportedGridNodeID
        {
            get {
                _ImportedGridNodeID++;
                return _ImportedGridNodeID; 
            }
            set {
                _ImportedGridNodeID = value; 
            }
        }

        private int _ImportedGridID = 0;
        public int ImportedGridID
        {
            get {
                _ImportedGridID++;
                return _ImportedGridID; 
            }
            set {
                _ImportedGridID = value; 
            }
        }

        private ElementID()
        {
        }


    }
}
