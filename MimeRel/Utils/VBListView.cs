using System.Collections.Generic;
using Xamarin.Forms;

namespace MimeRel.Utils
{
    /// <summary>
    /// A ListView whose rows may change height after they are shown.
    /// </summary>
    public class VBListView : ListView
    {
        readonly HashSet<Cell> _cells = new HashSet<Cell>();

        /// <summary>
        /// Asks every row in use to be measured again, so a row whose content grew or shrank gets
        /// its new height (only lists with HasUnevenRows resize rows).
        /// </summary>
        public void RefreshSizes()
        {
            foreach (var cell in new List<Cell>(_cells))
            {
                cell.ForceUpdateSize();
            }
        }

        protected override void SetupContent(Cell content, int index)
        {
            base.SetupContent(content, index);
            _cells.Add(content);
        }

        protected override void UnhookContent(Cell content)
        {
            base.UnhookContent(content);
            _cells.Remove(content);
        }
    }
}
