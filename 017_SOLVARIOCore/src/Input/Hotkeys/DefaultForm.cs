/*
 * An invisible, borderless 10x10 form that passes every window message to a handler set by the
 * caller, and builds a tray menu with one Close item.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
namespace SOLVARIO.Core.Input.Hotkeys {
	public class DefaultForm : Form {
		public DefaultForm() {
			InitializeComponent();
		}

	    Action<Message> _handler;
        public void SetHotkeyMessageHandlerDelegate(Action<Message> handler) { _handler = handler; }
        /// <summary>
        /// The handler gets a copy of each message before default processing, so it can read the
        /// message but not change what base handles.
        /// </summary>
        protected override void WndProc(ref Message m) {
            if (_handler != null) {
                _handler(m);
            }
            base.WndProc(ref m);
        }

        private System.ComponentModel.IContainer components;
        private ContextMenuStrip trayContextMenu;
        private ToolStripMenuItem TrayClose;

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.trayContextMenu = new ContextMenuStrip(this.components);
            this.TrayClose = new ToolStripMenuItem();
            this.trayContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // trayContextMenu
            // 
            this.trayContextMenu.Items.AddRange(new ToolStripItem[] {
                this.TrayClose});
            this.trayContextMenu.Name = "trayContextMenu";
            this.trayContextMenu.Size = new Size(101, 26);
            // 
            // TrayClose
            // 
            this.TrayClose.Name = "TrayClose";
            this.TrayClose.Size = new Size(100, 22);
            this.TrayClose.Text = "Close";
            // 
            // DefaultForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(10, 10);
            this.ControlBox = false;
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "DefaultForm";
            this.Opacity = 0D;
            this.Text = "DefaultForm";
            this.trayContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);
        }
	}
}
