using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ActionHandlers;
using App.Platform;
using JalviBex.Controls;
using JalviBex.Controls.MobileSecurity;
using JalviBex.Mobile.AntiVirus;

namespace Security.Tests.Calberen.Screens
{
    /// <summary>
    /// Drives the main program's screens as its user does: taps on the home screen's carousel, list entries and menu
    /// items, answers to the message boxes, the password typed at the device's prompt.
    /// </summary>
    internal static class Screens
    {
        /// <summary>The switches of a product with anti-theft, browsing protection and the learn-more link.</summary>
        public static readonly string[] AllFeatures = { "Q1", "q1", "r1" };

        public static IAlertDialogHost Host
        {
            get { return EngineHolder.GetEngine().GetSession(); }
        }

        public static Form Top
        {
            get { return Host.TopForm; }
        }

        /// <summary>Starts as Launcher does, with a subscription for a month and the product switches named.</summary>
        public static void Start(params string[] switchedOn)
        {
            if (Program.StartSession(DateTime.Now.AddDays(30), null, switchedOn) == null)
            {
                throw new InvalidOperationException("The start was refused.");
            }
            Program.Pump();
        }

        public static T Field<T>(object owner, string name)
        {
            for (Type type = owner.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
                if (field != null)
                {
                    return (T)field.GetValue(owner);
                }
            }
            throw new MissingFieldException(owner.GetType().Name, name);
        }

        public static void Call(object owner, string method, params object[] args)
        {
            owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);
            Program.Pump();
        }

        /// <summary>The home screen's carousel entry of the category, if it shows one.</summary>
        public static CarouselItem Entry(ThreatCategory category)
        {
            ProtectionStatusForm home = (ProtectionStatusForm)Host.TopForm;
            foreach (KeyValuePair<CarouselItem, ThreatCategory> pair in Field<Dictionary<CarouselItem, ThreatCategory>>(home, "carouselItems"))
            {
                if (pair.Value == category && Field<CarouselMenu>(home, "carouselMenu").CarouselItems.Contains(pair.Key))
                {
                    return pair.Key;
                }
            }
            return null;
        }

        public static void Tap(ThreatCategory category)
        {
            Call(Entry(category), "PerformClick");
        }

        /// <summary>Taps the entry of a list screen (its list's ItemClicked handler) whose first text is given.</summary>
        public static void Tap(string text, string handler)
        {
            Form screen = Top;
            foreach (FieldInfo field in screen.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
            {
                JalviBex.Controls.MobileSecurity.ListView list = field.GetValue(screen) as JalviBex.Controls.MobileSecurity.ListView;
                for (int i = 0; list != null && i < list.Items.Count; i++)
                {
                    if (list.Items[i].Text1 == text)
                    {
                        Call(screen, handler, list, i);
                        return;
                    }
                }
            }
            throw new ArgumentException(text);
        }

        /// <summary>Chooses the menu item, in the menu or one of its submenus.</summary>
        public static void Choose(Menu menu, string text)
        {
            Find(menu, text).PerformClick();
            Program.Pump();
        }

        public static MenuItem Find(Menu menu, string text)
        {
            foreach (MenuItem item in menu.MenuItems)
            {
                MenuItem found = item.Text == text ? item : Find(item, text);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        /// <summary>
        /// Answers the message boxes (and the disclaimer) the program shows from now on, in order; the texts they showed go to the list.
        /// Dispose stops answering.
        /// </summary>
        public static IDisposable Answer(List<string> shown, params DialogResult[] answers)
        {
            Queue<DialogResult> queue = new Queue<DialogResult>(answers);
            Timer timer = new Timer();
            timer.Interval = 100;
            timer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms)
                {
                    if ((box.GetType().Name == "MessageBoxForm" || box is DisclaimerDialog) && queue.Count > 0 && box.Visible)
                    {
                        shown.Add(box is DisclaimerDialog ? box.Controls[0].Text : Field<string>(box, "msgbox_text"));
                        box.DialogResult = queue.Dequeue();
                        return;
                    }
                }
            };
            timer.Start();
            return timer;
        }

        /// <summary>The value a status screen shows on the line of that name.</summary>
        public static string StatusOf(string line)
        {
            StatusPanel panel = Field<StatusPanel>(Top, "m_listView");
            foreach (StatusPanelItem item in Field<IList<StatusPanelItem>>(panel, "m_StatusItemList"))
            {
                if (item.Name == line)
                {
                    return item.ValueList[0];
                }
            }
            return null;
        }

        /// <summary>What the device recorded of the programs it was asked to start and the addresses to open.</summary>
        public static string DeviceLog()
        {
            string root = Environment.GetEnvironmentVariable("CE_ROOT");
            string log = Path.Combine(string.IsNullOrEmpty(root) ? Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "device") : root, "device.log");
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        /// <summary>The answer typed at the device's password prompt (the device stand-in's CE_PASSWORD).</summary>
        public static void Type(string password)
        {
            Environment.SetEnvironmentVariable("CE_PASSWORD", password);
        }
    }
}
