/*
 * Saves a form's position and size, and the text or check state of registered controls, in the
 * user's application registry key, and restores them later. With a form, loading happens on the
 * form's Load event and saving on FormClosed, after which both handlers are unhooked. Without a
 * form, only control values are handled, under a fixed prefix, and the caller must call
 * LoadSettings and SaveSettings itself. Controls must be registered before the values are loaded.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Microsoft.Win32;

namespace SydaRel.API.Forms.Tools
{
    public class ControlSettings
    {
        Form form;
        string baseControlName;
        string baseKeyName;
        List<Control> textControls = new List<Control>();
        FormClosedEventHandler formClosedHandler = null;
        EventHandler loadHandler = null;
        public ControlSettings() : this(null)
        {
        }
        public ControlSettings(Form control)
            : this(control, "")
        {
        }
        public ControlSettings(Form control, string baseControlName)
        {
            if (control != null)
            {
                form = control;
                this.baseControlName = baseControlName;
                // Every registry value name starts with this prefix. For example, a form of type
                // App.MainForm with an empty baseControlName gives App.MainForm__Top.
                baseKeyName = form.GetType().FullName + "_" + baseControlName + "_";
                formClosedHandler = new FormClosedEventHandler(form_FormClosed);
                form.FormClosed += formClosedHandler;
                loadHandler = new EventHandler(form_Load);
                form.Load += loadHandler;
            }
            else
            {
                baseKeyName = "AnonymousSettings_";
            }
        }
        public void AddControlText(Control c)
        {
            AddControl(c);
        }
        public void AddControl(Control c)
        {
            // A parent is required because the parent's type name is part of the control's
            // registry value name.
            if (c.Parent == null)
            {
                throw new System.InvalidOperationException("Control should be added to the control list of the form or some another control.");
            }
            textControls.Add(c);
        }
        void form_Load(object sender, EventArgs e)
        {
            // Holding Alt alone while the form loads skips restoring, so the form opens with its
            // default layout and values.
            if (Control.ModifierKeys == Keys.Alt)
            {
                return;
            }
            LoadSettings();
        }

        void form_FormClosed(object sender, FormClosedEventArgs e)
        {
            SaveSettings();
            if (form != null)
            {
                form.FormClosed -= formClosedHandler;
                form.Load -= loadHandler;
            }
        }
        public void LoadSettings()
        {
            RegistryKey rk = Application.UserAppDataRegistry;
            object o;
            if (form != null)
            {
                o = rk.GetValue(baseKeyName + "Top");
                // Only integer values are applied, so missing or differently typed entries keep
                // the form's current bounds.
                if (o is int) form.Top = (int)o;
                o = rk.GetValue(baseKeyName + "Left");
                if (o is int) form.Left = (int)o;
                o = rk.GetValue(baseKeyName + "Height");
                if (o is int) form.Height = (int)o;
                o = rk.GetValue(baseKeyName + "Width");
                if (o is int) form.Width = (int)o;
                // A saved position beyond the current working area is pulled back to 10 pixels
                // inside its edge.
                if (form.Top > SystemInformation.WorkingArea.Height) form.Top = SystemInformation.WorkingArea.Height - 10;
                if (form.Left > SystemInformation.WorkingArea.Width) form.Left = SystemInformation.WorkingArea.Width - 10;
            }

            foreach (Control editor in textControls)
            {
                // The name has the form prefix, then the parent type, control name and _TEXT, so
                // controls with the same name under different parent types do not clash.
                o = rk.GetValue(baseKeyName + editor.Parent.GetType().FullName + "_" + editor.Name + "_TEXT");
                if (o is string)
                {
                    if (editor is CheckBox)
                    {
                        (editor as CheckBox).Checked = bool.Parse(o as string);
                    }
                    else
                    {
                        editor.Text = o as string;
                    }
                }
            }
            rk.Close();
        }
        public void SaveSettings()
        {
            RegistryKey rk = Application.UserAppDataRegistry;
            // Bounds are stored only when the form sits no further than 100 pixels off the
            // top-left and is more than 10 pixels in each dimension, so bounds that are far off
            // screen or collapsed are not saved.
            if (form != null && form.Top > -100 && form.Left > -100 && form.Width > 10 && form.Height > 10)
            {
                rk.SetValue(baseKeyName + "Top", form.Top);
                rk.SetValue(baseKeyName + "Left", form.Left);
                rk.SetValue(baseKeyName + "Height", form.Height);
                rk.SetValue(baseKeyName + "Width", form.Width);
            }

            foreach (Control editor in textControls)
            {
                string key = baseKeyName + editor.Parent.GetType().FullName + "_" + editor.Name + "_TEXT";
                if (editor is CheckBox)
                {
                    // Check state is saved as text, which LoadSettings parses back to a bool.
                    rk.SetValue(key, (editor as CheckBox).Checked.ToString());
                }
                else
                {
                    rk.SetValue(key, editor.Text);
                }
            }
            rk.Close();
        }
    }
}
