/*
 * Root of a point chain: a PMXRuntimePoint with an extra AddChild that takes a whole list and
 * skips a null list.
 */
namespace Content.Scritps {
    public class PMXChainProcessor : PMXRuntimePoint {
        public int index;
        public bool isUseLocalRadiusAndColliderMask;
        public void AddChild(System.Collections.Generic.List<PMXRuntimePoint> childPoints) {
            for (int i = 0; i < (childPoints?.Count ?? 0); i++) {
                AddChild(childPoints[i]);
            }
        }
        public PMXChainProcessor() {
        }
    }
}
