/*
 * Base component for one list cell, with overridable hooks for context, item content and scroll
 * position; hiding or showing a cell turns its whole game object off or on.
 */
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    public class FancyScrollViewCell<TData, TContext> : MonoBehaviour
    where TContext : class
    {
        /// <summary>
        /// Index of the data item this cell shows, set from outside the cell.
        /// </summary>
        public int DataIndex { get; set; }

        public virtual void SetContext(TContext context)
        {
        }

        public virtual void UpdateContent(TData itemData)
        {
        }

        public virtual void UpdatePosition(float position)
        {
        }

        public virtual void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
        }
    }

    public class FancyScrollViewCell<TData> : FancyScrollViewCell<TData, FancyScrollViewNullContext>
    {
    }
}
