/*
 * A WinForms control that shows a scrolling log of messages as one ctlCommunicationLogItem per
 * message. Each item is docked to the top inside a filling panel. The log keeps at most MAX_ITEMS
 * entries, dropping and disposing the earliest when a new one goes past the cap.
 */
using Torrador.DeviceManager.Comms.Models;

namespace Torrador.DeviceManager.UI
{
  public class ctlCommunicationLog : System.Windows.Forms.UserControl
    {
    private const int MAX_ITEMS = 100;
    private System.ComponentModel.IContainer? components;
    private System.Windows.Forms.Panel pnlLogItems;

    public ctlCommunicationLog()
        {
        InitializeComponent();
        }

    public void AddMessage(Message message, bool outgoing)
        {
        // Layout is suspended so that adding and trimming reflow the panel only once.
        pnlLogItems.SuspendLayout();
        var item = new ctlCommunicationLogItem();
        item.Message = message;
        item.Outgoing = outgoing;
        item.Dock = System.Windows.Forms.DockStyle.Top;
        pnlLogItems.Controls.Add(item);
        if (pnlLogItems.Controls.Count > MAX_ITEMS)
          {
          // Index 0 holds the earliest added item still shown. The 101st message removes it,
          // leaving 100.
          var oldest = pnlLogItems.Controls[0];
          pnlLogItems.Controls.RemoveAt(0);
          // Removing a control from the collection does not dispose it, so this frees its window
          // handle.
          oldest.Dispose();
          }
        pnlLogItems.ResumeLayout();
        pnlLogItems.ScrollControlIntoView(item);
        }

    protected override void Dispose(bool disposing)
        {
        if (disposing && components != null)
          {
          components.Dispose();
          }
        base.Dispose(disposing);
        }

    private void InitializeComponent()
        {
        pnlLogItems = new System.Windows.Forms.Panel();
        SuspendLayout();
        //
        // pnlLogItems
        //
        pnlLogItems.Dock = System.Windows.Forms.DockStyle.Fill;
        pnlLogItems.Location = new System.Drawing.Point(0, 0);
        pnlLogItems.Name = "pnlLogItems";
        pnlLogItems.Size = new System.Drawing.Size(700, 333);
        pnlLogItems.TabIndex = 0;
        //
        // ctlCommunicationLog
        //
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        BackColor = System.Drawing.SystemColors.Window;
        Controls.Add(pnlLogItems);
        Name = "ctlCommunicationLog";
        Size = new System.Drawing.Size(700, 333);
        ResumeLayout(false);
        }
    }
}
