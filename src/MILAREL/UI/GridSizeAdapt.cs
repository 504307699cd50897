using UnityEngine;
using UnityEngine.UI;

namespace MILAREL.UI
{
    /// <summary>
    /// Sizes the square cells of the grid on this object so that the given number of rows fills its
    /// height.
    /// </summary>
    [RequireComponent(typeof(GridLayoutGroup))]
    public class GridSizeAdapt : MonoBehaviour
    {
        public void SetCellRowOrColNum(int num)
        {
            var grid = GetComponent<GridLayoutGroup>();
            var height = ((RectTransform)transform).rect.height;
            var size = (height - grid.spacing.y * (num - 1)) / num;
            grid.constraint = GridLayoutGroup.Constraint.FixedRowCount;
            grid.constraintCount = num;
            grid.cellSize = new Vector2(size, size);
        }
    }
}
