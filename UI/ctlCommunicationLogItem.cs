/*
 * One row of the communication log, showing a direction marker, a time, the message subject and a
 * compact parameter summary. Setting Message fills the labels and stamps the time when the row is
 * filled, not from the message itself. Setting Outgoing picks the marker and a bold or regular
 * font. The two fonts are static and shared by every row.
 */
using Torrador.DeviceManager.Comms.Models;
using System.Linq;

namespace Torrador.DeviceManager.UI
{
  public class ctlCommunicationLogItem : System.Windows.Forms.UserControl
    {
    private const int MAX_PARAMETER_LENGTH = 30;
    private Message m_Message;
    private bool m_Outgoing;
    private System.ComponentModel.IContainer? components;
    private System.Windows.Forms.Label lblMessage;
    private System.Windows.Forms.Label lblDirection;
    private System.Windows.Forms.Label lblParameters;
    private System.Windows.Forms.Label lblTime;
    private System.Windows.Forms.Panel panel1;
    private System.Windows.Forms.Panel panel2;
    /// <summary>
    /// Parameter names listed here are left out of the summary. The match is exact and
    /// case-sensitive.
    /// </summary>
    private string[] _ignoreParameters = { "ACCESSCONTROLCHECKRESULT" };
    /// <summary>
    /// Static, so every row shares one instance. Dispose here does not release these fonts.
    /// </summary>
    private static readonly System.Drawing.Font OutgoingFont = new System.Drawing.Font("Tahoma", 8F, System.Drawing.FontStyle.Bold);
    private static readonly System.Drawing.Font IncomingFont = new System.Drawing.Font("Tahoma", 8F);

    public ctlCommunicationLogItem()
        {
        InitializeComponent();
        }

    public Message Message
        {
        get
            {
            return m_Message;
            }
        set
            {
            m_Message = value;
            lblMessage.Text = m_Message.Subject;
            // This records when the row was filled, which can differ from when the message was
            // sent or received.
            lblTime.Text = DateTime.Now.ToLongTimeString();

            string parameters = string.Empty;
            if (value.MessageParameters.Count == 0)
              {
              // A message with no parameters shows "{ }".
              parameters = "{ }";
              }
            else
              {
              parameters += "{ ";
              foreach (MessageParameter item in value.MessageParameters)
                {
                if (!_ignoreParameters.Contains(item.Name))
                  {
                  parameters += item.Name + "=";
                  // Values longer than 30 characters are cut to their first 30, with no ellipsis.
                  // For example, A=1 and B=2 give "{ A=1, B=2 }".
                  if (item.Value.Length > MAX_PARAMETER_LENGTH)
                    {
                    parameters += item.Value.Substring(0, MAX_PARAMETER_LENGTH);
                    }
                  else
                    {
                    parameters += item.Value;
                    }
                  parameters += ", ";
                  }
                }
              // Trims the separator after the last shown parameter. If every parameter is ignored
              // there is nothing to trim, and the result is "{  }" with two spaces.
              if (parameters.EndsWith(", "))
                {
                parameters = parameters.Substring(0, parameters.Length - 2);
                }
              parameters += " }";
              }
            lblParameters.Text = parameters;
            }
        }

    public bool Outgoing
        {
        get
            {
            return m_Outgoing;
            }
        set
            {
            m_Outgoing = value;
            if (value)
                {
                lblDirection.Text = ">>";
                // The labels set no font of their own, so they follow the control's font.
                Font = OutgoingFont;
                }
            else
                {
                lblDirection.Text = "<<";
                Font = IncomingFont;
                }
            }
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
        lblMessage = new System.Windows.Forms.Label();
        lblDirection = new System.Windows.Forms.Label();
        lblParameters = new System.Windows.Forms.Label();
        lblTime = new System.Windows.Forms.Label();
        panel1 = new System.Windows.Forms.Panel();
        panel2 = new System.Windows.Forms.Panel();
        panel2.SuspendLayout();
        SuspendLayout();
        //
        // lblMessage
        //
        lblMessage.Dock = System.Windows.Forms.DockStyle.Left;
        lblMessage.Location = new System.Drawing.Point(130, 2);
        lblMessage.Name = "lblMessage";
        lblMessage.Size = new System.Drawing.Size(150, 18);
        lblMessage.TabIndex = 0;
        lblMessage.Text = "<Message>";
        //
        // lblDirection
        //
        lblDirection.Dock = System.Windows.Forms.DockStyle.Left;
        lblDirection.Location = new System.Drawing.Point(0, 2);
        lblDirection.Name = "lblDirection";
        lblDirection.Size = new System.Drawing.Size(30, 18);
        lblDirection.TabIndex = 1;
        lblDirection.Text = ">>";
        //
        // lblParameters
        //
        lblParameters.Dock = System.Windows.Forms.DockStyle.Fill;
        lblParameters.Location = new System.Drawing.Point(280, 2);
        lblParameters.Name = "lblParameters";
        lblParameters.Size = new System.Drawing.Size(612, 18);
        lblParameters.TabIndex = 2;
        lblParameters.Text = "<Parameters>";
        //
        // lblTime
        //
        lblTime.Dock = System.Windows.Forms.DockStyle.Left;
        lblTime.Location = new System.Drawing.Point(30, 2);
        lblTime.Name = "lblTime";
        lblTime.Size = new System.Drawing.Size(100, 18);
        lblTime.TabIndex = 3;
        lblTime.Text = "<Time>";
        //
        // panel1
        //
        panel1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
        panel1.Dock = System.Windows.Forms.DockStyle.Bottom;
        panel1.Location = new System.Drawing.Point(0, 20);
        panel1.Name = "panel1";
        panel1.Size = new System.Drawing.Size(892, 1);
        panel1.TabIndex = 4;
        //
        // panel2
        //
        panel2.Controls.Add(lblParameters);
        panel2.Controls.Add(lblMessage);
        panel2.Controls.Add(lblTime);
        panel2.Controls.Add(lblDirection);
        panel2.Dock = System.Windows.Forms.DockStyle.Top;
        panel2.Location = new System.Drawing.Point(0, 0);
        panel2.Name = "panel2";
        panel2.Padding = new System.Windows.Forms.Padding(0, 2, 0, 0);
        panel2.Size = new System.Drawing.Size(892, 20);
        panel2.TabIndex = 5;
        //
        // ctlCommunicationLogItem
        //
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        BackColor = System.Drawing.SystemColors.Window;
        Controls.Add(panel2);
        Controls.Add(panel1);
        Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
        Margin = new System.Windows.Forms.Padding(0);
        Name = "ctlCommunicationLogItem";
        Size = new System.Drawing.Size(892, 21);
        panel2.ResumeLayout(false);
        ResumeLayout(false);
        }
    }
}
