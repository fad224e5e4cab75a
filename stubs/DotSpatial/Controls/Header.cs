// Stand-in for DotSpatial.Controls.Header's SimpleActionItem and IHeaderControl (DotSpatial is not
// served): only the members this project calls, with a header shown as a ToolStrip.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace DotSpatial.Controls.Header
{
    /// <summary>
    /// A button of the header.
    /// </summary>
    public class SimpleActionItem : INotifyPropertyChanged
    {
        private bool enabled = true;

        public SimpleActionItem(string rootKey, string caption, EventHandler clickEventHandler)
        {
            RootKey = rootKey;
            Caption = caption;
            ClickEventHandler = clickEventHandler;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string RootKey { get; private set; }

        public string Caption { get; set; }

        public EventHandler ClickEventHandler { get; private set; }

        public string GroupCaption { get; set; }

        public Image SmallImage { get; set; }

        public string ToolTipText { get; set; }

        public string Key { get; set; }

        /// <summary>
        /// A change shows on the item's button at once.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }
            set
            {
                enabled = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Enabled"));
            }
        }
    }

    public interface IHeaderControl
    {
        void Add(SimpleActionItem item);

        /// <summary>
        /// Removes every item added.
        /// </summary>
        void RemoveAll();
    }

    /// <summary>
    /// A header that shows its items as buttons of a ToolStrip, each with its image and its tool
    /// tip as text.
    /// </summary>
    public class ToolStripHeaderControl : IHeaderControl
    {
        private readonly ToolStrip toolStrip;
        private readonly Dictionary<SimpleActionItem, ToolStripButton> buttons = new Dictionary<SimpleActionItem, ToolStripButton>();

        public ToolStripHeaderControl(ToolStrip toolStrip)
        {
            this.toolStrip = toolStrip;
        }

        public void Add(SimpleActionItem item)
        {
            ToolStripButton button = new ToolStripButton(item.ToolTipText ?? item.Caption, item.SmallImage, item.ClickEventHandler)
            {
                Name = item.Key,
                ToolTipText = item.ToolTipText,
                Enabled = item.Enabled
            };
            item.PropertyChanged += Item_PropertyChanged;
            buttons[item] = button;
            toolStrip.Items.Add(button);
        }

        public void RemoveAll()
        {
            foreach (KeyValuePair<SimpleActionItem, ToolStripButton> pair in buttons)
            {
                pair.Key.PropertyChanged -= Item_PropertyChanged;
                toolStrip.Items.Remove(pair.Value);
            }
            buttons.Clear();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            SimpleActionItem item = (SimpleActionItem)sender;
            buttons[item].Enabled = item.Enabled;
        }
    }
}
