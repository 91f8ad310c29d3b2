// Stand-in for the Milestone XProtect MIP SDK (VideoOS.Platform.UI): the dialog that picks an item.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace VideoOS.Platform.UI
{
    /// <summary>Lists the items of KindFilter and returns the one picked.</summary>
    public class ItemPickerForm : Form
    {
        private readonly ListBox _list = new ListBox { Dock = DockStyle.Fill, DisplayMember = "Name" };
        private readonly Button _ok = new Button { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };

        public ItemPickerForm()
        {
            Text = "Select item";
            Controls.Add(_list);
            Controls.Add(_ok);
            AcceptButton = _ok;
            _list.DoubleClick += (sender, e) =>
            {
                if (AutoAccept && _list.SelectedItem != null)
                {
                    DialogResult = DialogResult.OK;
                }
            };
        }

        public Guid KindFilter { get; set; }
        public Item SelectedItem { get; set; }

        /// <summary>A double click on an item accepts it.</summary>
        public bool AutoAccept { get; set; }

        public void Init(List<Item> items)
        {
            _list.Items.Clear();
            _list.Items.AddRange(items.Where(item => item.FQID.Kind == KindFilter).ToArray<object>());
            _list.SelectedItem = items.FirstOrDefault(item => SelectedItem != null && item.FQID.ObjectId == SelectedItem.FQID.ObjectId);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (DialogResult == DialogResult.OK && _list.SelectedItem is Item item)
            {
                SelectedItem = item;
            }
            base.OnFormClosing(e);
        }
    }
}
