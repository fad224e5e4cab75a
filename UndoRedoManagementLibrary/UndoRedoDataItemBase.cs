/*
 * Base of every undo record. It pairs an Operator tag with one DotSpatial feature, and subclasses
 * add per-action state.
 */
using DotSpatial.Data;

namespace UndoRedoManagementLibrary
{
    public abstract class UndoRedoDataItemBase
    {
        public Operator Operator
        {
            get;
            set;
        }

        public IFeature Item
        {
            get;
            set;
        }
    }
}
