/*
 * Keeps the undo and redo history pointing at current feature objects, and exposes the group's
 * layers, feature sets, categories and feature maps. ResetUndoRedoItem walks
 * UndoRedoManagement.Instance.UndoList and then RedoList. In each recorded item it swaps one
 * feature object for another in the places it checks for that item's type: the item's own Item,
 * list slots, dictionary keys and values, and nested recorded items. The two interpolate maps
 * start empty and are handed out by reference through their properties. The constructors that take
 * a map or a layer container call InitFeatureSets after the base constructor; the parameterless
 * one does not.
 */
using DotSpatial.Controls;
using DotSpatial.Data;
using DotSpatial.Symbology;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using UndoRedoManagementLibrary;

namespace SketchLibrary {
    public partial class SketchMapGroup: MapGroup {
        /// <summary>
        /// Private feature-to-feature maps, each created empty together with the object; these two
        /// have no property here and are reachable only from inside the class.
        /// </summary>
        private Dictionary<IFeature, IFeature> originalFeatureMapping_Terminal = new Dictionary<IFeature, IFeature>();
        private Dictionary<IFeature, IFeature> originalFeatureMapping_Internal = new Dictionary<IFeature, IFeature>();
        /// <summary>
        /// Created empty with the object; the two properties below return these same instances, so
        /// anything a caller adds or removes through them lands in these fields.
        /// </summary>
        private Dictionary<IFeature, IFeature> interpolateFeatureMapping = new Dictionary<IFeature, IFeature>();
        private Dictionary<IFeature, IFeature> interpolateFeatureMapping_IncreaseDensity = new Dictionary<IFeature, IFeature>();

        /// <summary>
        /// Replaces oldFeature by newFeature in the recorded undo and redo items, so later undo or
        /// redo steps read newFeature where they held oldFeature. Matching is by reference: the
        /// operands are typed as interfaces, so == compares object identity, and a distinct object
        /// with equal content is left alone. The common Item field is checked on every item first.
        /// After that, only the first type test that matches in the else-if chain runs, and items
        /// of other types get just the Item check. Items are edited in place, and nothing is added
        /// to or removed from either list.
        /// </summary>
        private void ResetUndoRedoItem(IFeature oldFeature, IFeature newFeature) {
            // The loop changes fields inside the items but not UndoList itself, so enumerating it
            // while assigning is allowed.
            foreach (UndoRedoDataItemBase item in UndoRedoManagement.Instance.UndoList) {
                if (item.Item == oldFeature) item.Item = newFeature;
                if(item is UndoRedoDataItem_AddMergedGrid) {
                    UndoRedoDataItem_AddMergedGrid temp = item as UndoRedoDataItem_AddMergedGrid;
                    // Every slot is scanned rather than stopping at the first hit, so a feature
                    // listed twice is replaced twice.
                    for(int i = 0; i<temp.GridNodes.Count; ++i) {
                        if (temp.GridNodes[i] == oldFeature) temp.GridNodes[i] = newFeature;
                    }
                } else if(item is UndoRedoDataItem_FetchLine) { 
                    UndoRedoDataItem_FetchLine temp = item as UndoRedoDataItem_FetchLine;
                    // Either nested item may be null, so each is tested before its Item is read.
                    // The two tests are independent, so a feature held by both nested items is
                    // replaced in both.
                    if(temp.DataItem_AddLine!=null && temp.DataItem_AddLine.Item == oldFeature)
                        temp.DataItem_AddLine.Item = newFeature;
                    if(temp.DataItem_LineInterpolated!=null && temp.DataItem_LineInterpolated.Item == oldFeature)
                        temp.DataItem_LineInterpolated.Item = newFeature;
                } else if (item is UndoRedoDataItem_GridPartition) {
                    UndoRedoDataItem_GridPartition temp = item as UndoRedoDataItem_GridPartition;
                    // Area features are plain list entries; the per-area node and cell lists are
                    // stored as dictionary values keyed by a feature and are handled below.
                    for (int i = 0; i < temp.AreaFeatures.Count; ++i) {
                        if (temp.AreaFeatures[i] == oldFeature) temp.AreaFeatures[i] = newFeature;
                    }
                    // Moves the list stored under oldFeature to the key newFeature. The new key is
                    // written before the old one is removed, and if newFeature was already a key,
                    // its previous list is overwritten. The same three steps repeat for the other
                    // three dictionaries. For example, NodeFeatures {A: [n1, A]} with oldFeature A
                    // and newFeature B becomes {B: [n1, A]} here, and the value scan below turns
                    // it into {B: [n1, B]}.
                    if (temp.OriginalNodeFeatures.ContainsKey(oldFeature)) {
                        List<IFeature> allNodes = temp.OriginalNodeFeatures[oldFeature];
                        temp.OriginalNodeFeatures[newFeature] = allNodes;
                        temp.OriginalNodeFeatures.Remove(oldFeature);
                    }
                    if (temp.NodeFeatures.ContainsKey(oldFeature)) {
                        List<IFeature> allNodes = temp.NodeFeatures[oldFeature];
                        temp.NodeFeatures[newFeature] = allNodes;
                        temp.NodeFeatures.Remove(oldFeature);
                    }

                    if (temp.OriginalGridFeatures.ContainsKey(oldFeature)) {
                        List<IFeature> allGrids = temp.OriginalGridFeatures[oldFeature];
                        temp.OriginalGridFeatures[newFeature] = allGrids;
                        temp.OriginalGridFeatures.Remove(oldFeature);
                    }
                    // All four rekeying steps finish before the value scan enumerates Values,
                    // because adding or removing keys during that enumeration would throw. The
                    // scan itself only assigns list slots, which leaves each dictionary's key set
                    // unchanged.
                    if (temp.GridFeatures.ContainsKey(oldFeature)) {
                        List<IFeature> allGrids = temp.GridFeatures[oldFeature];
                        temp.GridFeatures[newFeature] = allGrids;
                        temp.GridFeatures.Remove(oldFeature);
                    }
                    // A feature stands in the lists under any key (the nodes and cells of a
                    // block's grid), so every list of the four dictionaries is scanned.
                    foreach (var features in new[] { temp.OriginalNodeFeatures, temp.NodeFeatures, temp.OriginalGridFeatures, temp.GridFeatures })
                        foreach (List<IFeature> list in features.Values)
                            for (int i = 0; i < list.Count; ++i)
                                if (list[i] == oldFeature) list[i] = newFeature;
                } else if (item is UndoRedoDataItem_LineInterpolated) {
                    // Only the records in OtherLineInterpolated are checked here; this item's own
                    // Item was already handled by the common check at the top of the loop.
                    UndoRedoDataItem_LineInterpolated temp2 = item as UndoRedoDataItem_LineInterpolated;
                    foreach(UndoRedoDataItem_LineInterpolated temp in temp2.OtherLineInterpolated) {
                        if (temp.Item == oldFeature) temp.Item = newFeature;
                    }
                } else if (item is UndoRedoDataItem_MergeGrid) {
                    // The four lists are scanned one after another, each in full, so a feature
                    // present in both the original and the current lists is replaced in both.
                    UndoRedoDataItem_MergeGrid temp = item as UndoRedoDataItem_MergeGrid;
                    for(int i = 0; i < temp.OriginalNodes.Count; ++i) {
                        if (temp.OriginalNodes[i] == oldFeature) temp.OriginalNodes[i] = newFeature;
                    }
                    for (int i = 0; i < temp.Nodes.Count; ++i) {
                        if (temp.Nodes[i] == oldFeature) temp.Nodes[i] = newFeature;
                    }
                    for (int i = 0; i < temp.OriginalGrids.Count; ++i) {
                        if (temp.OriginalGrids[i] == oldFeature) temp.OriginalGrids[i] = newFeature;
                    }
                    for (int i = 0; i < temp.Grids.Count; ++i) {
                        if (temp.Grids[i] == oldFeature) temp.Grids[i] = newFeature;
                    }
                } else if (item is UndoRedoDataItem_RemoveArea) {
                    // Works on two levels. First come each removed grid's own Item and the
                    // RemovedNodes that grid carries as bare features. Then come the node records
                    // kept directly on the area, whose entries are compared through their Item.
                    UndoRedoDataItem_RemoveArea temp = item as UndoRedoDataItem_RemoveArea;
                    for (int j = 0; j < temp.RemovedGrids.Count; ++j) {
                        if (temp.RemovedGrids[j].Item == oldFeature) temp.RemovedGrids[j].Item = newFeature;
                        for (int k = 0; k < temp.RemovedGrids[j].RemovedNodes.Count; ++k) {
                            if (temp.RemovedGrids[j].RemovedNodes[k] == oldFeature) temp.RemovedGrids[j].RemovedNodes[k] = newFeature;
                        }
                    }
                    for (int j = 0; j < temp.RemovedNodes.Count; ++j) {
                        if (temp.RemovedNodes[j].Item == oldFeature) temp.RemovedNodes[j].Item = newFeature;
                    }
                } else if (item is UndoRedoDataItem_RemoveLine) {
                    // Each entry of RemovedAreas is itself a RemoveArea record. Its Item, the Item
                    // of each of its removed grids and the Item of each of its removed nodes are
                    // compared against oldFeature.
                    UndoRedoDataItem_RemoveLine temp = item as UndoRedoDataItem_RemoveLine;
                    for (int i = 0; i < temp.RemovedAreas.Count; ++i) {
                        UndoRedoDataItem_RemoveArea temp2 = temp.RemovedAreas[i];
                        if (temp2.Item == oldFeature) temp2.Item = newFeature;
                        for (int j = 0; j < temp2.RemovedGrids.Count; ++j) {
                            if (temp2.RemovedGrids[j].Item == oldFeature) temp2.RemovedGrids[j].Item = newFeature;
                        }
                        for (int j = 0; j < temp2.RemovedNodes.Count; ++j) {
                            if (temp2.RemovedNodes[j].Item == oldFeature) temp2.RemovedNodes[j].Item = newFeature;
                        }
                    }
                } else if (item is UndoRedoDataItem_RemoveMergedGrid) {
                    // RemovedNodes here holds features directly, so slots are compared and
                    // assigned as they are, unlike the RemoveArea node records, which are reached
                    // through Item.
                    UndoRedoDataItem_RemoveMergedGrid temp = item as UndoRedoDataItem_RemoveMergedGrid;
                    for (int j = 0; j < temp.RemovedNodes.Count; ++j) {
                        if (temp.RemovedNodes[j] == oldFeature) temp.RemovedNodes[j] = newFeature;
                    }
                } else if (item is UndoRedoDataItem_RemoveAreaGrid) {
                    // Same direct slot replacement as the merged-grid removal above, applied to
                    // this item type's own RemovedNodes list.
                    UndoRedoDataItem_RemoveAreaGrid temp = item as UndoRedoDataItem_RemoveAreaGrid;
                    for (int j = 0; j < temp.RemovedNodes.Count; ++j) {
                        if (temp.RemovedNodes[j] == oldFeature) temp.RemovedNodes[j] = newFeature;
                    }
                } else if (item is UndoRedoDataItem_ImportGrid) {
                    // All four lists are scanned: the original nodes and grids, and the current
                    // ones.
                    UndoRedoDataItem_ImportGrid temp = item as UndoRedoDataItem_ImportGrid;
                    for (int i = 0; i < temp.OriginalNodes.Count; ++i) {
                        if (temp.OriginalNodes[i] == oldFeature) temp.OriginalNodes[i] = newFeature;
                    }
                    for (int i = 0; i < temp.OriginalGrids.Count; ++i) {
                        if (temp.OriginalGrids[i] == oldFeature) temp.OriginalGrids[i] = newFeature;
                    }
                    for (int i = 0; i < temp.Nodes.Count; ++i) {
                        if (temp.Nodes[i] == oldFeature) temp.Nodes[i] = newFeature;
                    }
                    for (int i = 0; i < temp.Grids.Count; ++i) {
                        if (temp.Grids[i] == oldFeature) temp.Grids[i] = newFeature;
                    }
                } else if (item is UndoRedoDataItem_ImportGrid_Clear) {
                    // This item type carries only the original nodes and grids, so just those two
                    // lists are scanned.
                    UndoRedoDataItem_ImportGrid_Clear temp = item as UndoRedoDataItem_ImportGrid_Clear;
                    for (int i = 0; i < temp.OriginalNodes.Count; ++i) {
                        if (temp.OriginalNodes[i] == oldFeature) temp.OriginalNodes[i] = newFeature;
                    }
                    for (int i = 0; i < temp.OriginalGrids.Count; ++i) {
                        if (temp.OriginalGrids[i] == oldFeature) temp.OriginalGrids[i] = newFeature;
                    }
                }
            }
            // The redo list gets the same treatment as the undo list, branch for branch, so a
            // feature is updated whichever side of the history its action currently sits on. A
            // branch added to or changed in one loop needs the same change in the other.
            foreach (UndoRedoDataItemBase item in UndoRedoManagement.Instance.RedoList) {
                if (item.Item == oldFeature) item.Item = newFeature;
                if(item is UndoRedoDataItem_AddMergedGrid) {
                    UndoRedoDataItem_AddMergedGrid temp = item as UndoRedoDataItem_AddMergedGrid;
                    // Same full scan of GridNodes as in the undo loop.
                    for(int i = 0; i< temp.GridNodes.Count; ++i) {
                        if (temp.GridNodes[i] == oldFeature) temp.GridNodes[i] = newFeature;
                    }
                } else if(item is UndoRedoDataItem_FetchLine) { 
                    UndoRedoDataItem_FetchLine temp = item as UndoRedoDataItem_FetchLine;
                    // Both nested records may be null here as well; each is tested on its own.
                    if(temp.DataItem_AddLine!=null && temp.DataItem_AddLine.Item == oldFeature)
                        temp.DataItem_AddLine.Item = newFeature;
                    if(temp.DataItem_LineInterpolated!=null && temp.DataItem_LineInterpolated.Item == oldFeature)
                        temp.DataItem_LineInterpolated.Item = newFeature;
                } else if (item is UndoRedoDataItem_GridPartition) {
                    UndoRedoDataItem_GridPartition temp = item as UndoRedoDataItem_GridPartition;
                    for(int i = 0; i < temp.AreaFeatures.Count; ++i) {
                        if (temp.AreaFeatures[i] == oldFeature) temp.AreaFeatures[i] = newFeature;
                    }
                    // Rekeys each of the four dictionaries the same way as in the undo loop, with
                    // the new key written before the old key is removed.
                    if (temp.OriginalNodeFeatures.ContainsKey(oldFeature)) {
                        List<IFeature> allNodes = temp.OriginalNodeFeatures[oldFeature];
                        temp.OriginalNodeFeatures[newFeature] = allNodes;
                        temp.OriginalNodeFeatures.Remove(oldFeature);
                    }
                    if (temp.NodeFeatures.ContainsKey(oldFeature)) {
                        List<IFeature> allNodes = temp.NodeFeatures[oldFeature];
                        temp.NodeFeatures[newFeature] = allNodes;
                        temp.NodeFeatures.Remove(oldFeature);
                    }

                    if (temp.OriginalGridFeatures.ContainsKey(oldFeature)) {
                        List<IFeature> allGrids = temp.OriginalGridFeatures[oldFeature];
                        temp.OriginalGridFeatures[newFeature] = allGrids;
                        temp.OriginalGridFeatures.Remove(oldFeature);
                    }
                    // As in the undo loop, rekeying is complete before the value scan enumerates
                    // Values.
                    if (temp.GridFeatures.ContainsKey(oldFeature)) {
                        List<IFeature> allGrids = temp.GridFeatures[oldFeature];
                        temp.GridFeatures[newFeature] = allGrids;
                        temp.GridFeatures.Remove(oldFeature);
                    }
                    // A feature stands in the lists under any key (the nodes and cells of a
                    // block's grid), so every list of the four dictionaries is scanned.
                    foreach (var features in new[] { temp.OriginalNodeFeatures, temp.NodeFeatures, temp.OriginalGridFeatures, temp.GridFeatures })
                        foreach (List<IFeature> list in features.Values)
                            for (int i = 0; i < list.Count; ++i)
                                if (list[i] == oldFeature) list[i] = newFeature;
                } else if (item is UndoRedoDataItem_LineInterpolated) {
                    UndoRedoDataItem_LineInterpolated temp2 = item as UndoRedoDataItem_LineInterpolated;
                    // Only the nested records are checked; this item's own Item was handled by the
                    // common check.
                    foreach(UndoRedoDataItem_LineInterpolated temp in temp2.OtherLineInterpolated) {
                        if (temp.Item == oldFeature) temp.Item = newFeature;
                    }
                } else if (item is UndoRedoDataItem_MergeGrid) {
                    // The four lists are scanned in full, as in the undo loop.
                    UndoRedoDataItem_MergeGrid temp = item as UndoRedoDataItem_MergeGrid;
                    for(int i = 0; i < temp.OriginalNodes.Count; ++i) {
                        if (temp.OriginalNodes[i] == oldFeature) temp.OriginalNodes[i] = newFeature;
                    }
                    for (int i = 0; i < temp.Nodes.Count; ++i) {
                        if (temp.Nodes[i] == oldFeature) temp.Nodes[i] = newFeature;
                    }
                    for (int i = 0; i < temp.OriginalGrids.Count; ++i) {
                        if (temp.OriginalGrids[i] == oldFeature) temp.OriginalGrids[i] = newFeature;
                    }
                    for (int i = 0; i < temp.Grids.Count; ++i) {
                        if (temp.Grids[i] == oldFeature) temp.Grids[i] = newFeature;
                    }
                } else if (item is UndoRedoDataItem_RemoveArea) {
                    // The same two-level walk as in the undo loop: grids with their bare node
                    // lists, then the node records.
                    UndoRedoDataItem_RemoveArea temp = item as UndoRedoDataItem_RemoveArea;
                    for (int j = 0; j < temp.RemovedGrids.Count; ++j) {
                        if (temp.RemovedGrids[j].Item == oldFeature) temp.RemovedGrids[j].Item = newFeature;
                        for (int k = 0; k < temp.RemovedGrids[j].RemovedNodes.Count; ++k) {
                            if (temp.RemovedGrids[j].RemovedNodes[k] == oldFeature) temp.RemovedGrids[j].RemovedNodes[k] = newFeature;
                        }
                    }
                    for (int j = 0; j < temp.RemovedNodes.Count; ++j) {
                        if (temp.RemovedNodes[j].Item == oldFeature) temp.RemovedNodes[j].Item = newFeature;
                    }
                } else if (item is UndoRedoDataItem_RemoveLine) {
                    // Each nested removed area is checked on its Item, its grids' Item and its
                    // nodes' Item, as in the undo loop.
                    UndoRedoDataItem_RemoveLine temp = item as UndoRedoDataItem_RemoveLine;
                    for (int i = 0; i < temp.RemovedAreas.Count; ++i) {
                        UndoRedoDataItem_RemoveArea temp2 = temp.RemovedAreas[i];
                        if (temp2.Item == oldFeature) temp2.Item = newFeature;
                        for (int j = 0; j < temp2.RemovedGrids.Count; ++j) {
                            if (temp2.RemovedGrids[j].Item == oldFeature) temp2.RemovedGrids[j].Item = newFeature;
                        }
                        for (int j = 0; j < temp2.RemovedNodes.Count; ++j) {
                            if (temp2.RemovedNodes[j].Item == oldFeature) temp2.RemovedNodes[j].Item = newFeature;
                        }
                    }
                } else if (item is UndoRedoDataItem_RemoveMergedGrid) {
                    // Direct slot replacement in RemovedNodes.
                    UndoRedoDataItem_RemoveMergedGrid temp = item as UndoRedoDataItem_RemoveMergedGrid;
                    for (int j = 0; j < temp.RemovedNodes.Count; ++j) {
                        if (temp.RemovedNodes[j] == oldFeature) temp.RemovedNodes[j] = newFeature;
                    }
                } else if (item is UndoRedoDataItem_RemoveAreaGrid) {
                    // Direct slot replacement in RemovedNodes.
                    UndoRedoDataItem_RemoveAreaGrid temp = item as UndoRedoDataItem_RemoveAreaGrid;
                    for (int j = 0; j < temp.RemovedNodes.Count; ++j) {
                        if (temp.RemovedNodes[j] == oldFeature) temp.RemovedNodes[j] = newFeature;
                    }
                } else if (item is UndoRedoDataItem_ImportGrid) {
                    // All four node and grid lists are scanned.
                    UndoRedoDataItem_ImportGrid temp = item as UndoRedoDataItem_ImportGrid;
                    for (int i = 0; i < temp.OriginalNodes.Count; ++i) {
                        if (temp.OriginalNodes[i] == oldFeature) temp.OriginalNodes[i] = newFeature;
                    }
                    for (int i = 0; i < temp.OriginalGrids.Count; ++i) {
                        if (temp.OriginalGrids[i] == oldFeature) temp.OriginalGrids[i] = newFeature;
                    }
                    for (int i = 0; i < temp.Nodes.Count; ++i) {
                        if (temp.Nodes[i] == oldFeature) temp.Nodes[i] = newFeature;
                    }
                    for (int i = 0; i < temp.Grids.Count; ++i) {
                        if (temp.Grids[i] == oldFeature) temp.Grids[i] = newFeature;
                    }
                } else if (item is UndoRedoDataItem_ImportGrid_Clear) {
                    // Only the two original lists exist on this type, so only those are scanned.
                    UndoRedoDataItem_ImportGrid_Clear temp = item as UndoRedoDataItem_ImportGrid_Clear;
                    for (int i = 0; i < temp.OriginalNodes.Count; ++i) {
                        if (temp.OriginalNodes[i] == oldFeature) temp.OriginalNodes[i] = newFeature;
                    }
                    for (int i = 0; i < temp.OriginalGrids.Count; ++i) {
                        if (temp.OriginalGrids[i] == oldFeature) temp.OriginalGrids[i] = newFeature;
                    }
                }
            }
        }


        /// <summary>
        /// The category and style properties below can be set only inside this class, by
        /// InitFeatureSets and Deserialize.
        /// </summary>
        public PointCategory InterpolatedPointCategory {
            get;
            private set;
        }
        /// <summary>
        /// Like InterpolatedPointCategory, this has a private setter, so code outside
        /// SketchMapGroup can read it but never assign it.
        /// </summary>
        public PointCategory InterpolatedPointCategory_IncreaseDensity {
            get;
            private set;
        }
        
        /// <summary>
        /// The two line categories are read-only to outside code; only members of this class can
        /// replace them.
        /// </summary>
        public LineCategory LineCategory_I {
            get;
            private set;
        }
        public LineCategory LineCategory_J {
            get;
            private set;
        }

        /// <summary>
        /// Returns the field instance itself rather than a copy, so a caller's changes to the
        /// returned dictionary change the group's own map.
        /// </summary>
        public Dictionary<IFeature, IFeature> InterpolateFeatureMapping {
            get {
                return interpolateFeatureMapping;
            }
        }
        /// <summary>
        /// Also hands out the live field instance, which starts as an empty dictionary.
        /// </summary>
        public Dictionary<IFeature, IFeature> InterpolateFeatureMapping_IncreaseDensity {
            get {
                return interpolateFeatureMapping_IncreaseDensity;
            }
        }

        /// <summary>
        /// Read-only access to the lineLayer field. It has no setter, so the layer can be changed
        /// only inside the class.
        /// </summary>
        public IMapFeatureLayer LineLayer {
            get {
                return lineLayer;
            }
        }
        /// <summary>
        /// Public getter and setter. Assigning here replaces only this property's value and does
        /// not touch LineLayer.
        /// </summary>
        public SketchLineShapefile LineFeatureSet {
            get; set;
        }

        /// <summary>
        /// Getter-only view of the originalLayer field. It holds whatever that field holds,
        /// including null if the field has not been assigned.
        /// </summary>
        public IMapFeatureLayer OriginalLayer {
            get {
                return originalLayer;
            }
        }

        /// <summary>
        /// Getter-only view of the areaLayer field.
        /// </summary>
        public IMapFeatureLayer AreaLayer {
            get {
                return areaLayer;
            }
        }
        /// <summary>
        /// The grid and merged-grid groups have private setters, so only SketchMapGroup itself can
        /// replace them.
        /// </summary>
        public SketchGridMapGroup GridLayer {
            get;
            private set;
        }
        public SketchMergedGridMapGroup MergedGridLayer {
            get;
            private set;
        }

        /// <summary>
        /// Publicly settable, like the other feature-set properties, and assigned independently of
        /// OriginalLayer.
        /// </summary>
        public SketchOriginalPointShapefile OriginalPointFeatureSet {
            get; set;
        }

        /// <summary>
        /// Getter-only view of the interpolateLayer field.
        /// </summary>
        public IMapFeatureLayer InterpolateLayer {
            get {
                return interpolateLayer;
            }
        }
        /// <summary>
        /// Publicly settable, with no link to InterpolateLayer enforced by this property.
        /// </summary>
        public SketchInterpolatePointShapefile InterpolatePointFeatureSet {
            get; set;
        }
        /// <summary>
        /// Publicly settable area feature set, separate from the AreaLayer getter.
        /// </summary>
        public SketchAreaShapefile AreaFeatureSet {
            get; set;
        }

        /// <summary>
        /// Getter-only view of the defaultLineCategory field, with no setter exposed.
        /// </summary>
        public LineCategory DefaultLineCategory {
            get {
                return defaultLineCategory;
            }
        }

        /// <summary>
        /// The elevation feature set and elevation layer both have private setters and are assigned
        /// only from inside the class.
        /// </summary>
        public SketchElevationPointShapefile ElevationFeatureSet {
            get;
            private set;
        }
        public IMapFeatureLayer ElevationLayer {
            get;
            private set;
        }

        /// <summary>
        /// Private setter; outside code can only read this group.
        /// </summary>
        public SketchImportedGridMapGroup ImportedGridLayer {
            get;
            private set;
        }

        /// <summary>
        /// Runs only the parameterless base constructor and does not call InitFeatureSets. Every
        /// auto-property here therefore starts at null until something inside the class, or a
        /// public setter, assigns it.
        /// </summary>
        public SketchMapGroup() {

        }
        /// <summary>
        /// InitFeatureSets runs only after the base MapGroup constructor has finished with the map
        /// and name.
        /// </summary>
        public SketchMapGroup(IMap map, string name) : base(map, name) {
            InitFeatureSets();
        }
        /// <summary>
        /// Same order as the constructor above: the base constructor receives the container, frame
        /// and progress handler first, and InitFeatureSets runs afterward.
        /// </summary>
        public SketchMapGroup(
            System.Collections.Generic.ICollection<IMapLayer> container,
            IMapFrame frame, DotSpatial.Data.IProgressHandler progressHandler) : base(container, frame, progressHandler) {
            InitFeatureSets();
        }
    }
}
