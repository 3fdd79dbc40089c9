using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;

namespace LANDETRO.Common.Win.Localization
{
    /// <summary>
    /// Which culture wins: GlobalizationFirst keeps the user's own UI culture (the system's
    /// globalization setting) and falls back to the culture the product asks for.
    /// </summary>
    public enum LocalizationOrder
    {
        GlobalizationFirst
    }

    /// <summary>
    /// Sets the UI culture of the calling thread before a form loads its resources.
    /// </summary>
    public class LocalizationProvider
    {
        private const string CATEGORY = "Localization";

        public void ApplyCulture(string product, string culture, LocalizationOrder order)
        {
            CultureInfo applied = CultureInfo.CurrentUICulture;
            if (order != LocalizationOrder.GlobalizationFirst || applied.Equals(CultureInfo.InvariantCulture))
            {
                applied = GetCulture(culture);
            }
            Thread.CurrentThread.CurrentUICulture = applied;
            Trace.WriteLine(string.Format("{0}: UI culture [{1}] (asked for [{2}])", product, applied.Name, culture), CATEGORY);
        }

        // A name the system does not know (such as "en-EN") falls back to its language, then to
        // the invariant culture.
        private static CultureInfo GetCulture(string name)
        {
            try
            {
                return CultureInfo.GetCultureInfo(name);
            }
            catch (CultureNotFoundException)
            {
                try
                {
                    return CultureInfo.GetCultureInfo(name.Split('-')[0]);
                }
                catch (CultureNotFoundException)
                {
                    return CultureInfo.InvariantCulture;
                }
            }
        }
    }

    /// <summary>
    /// Shows the standard message box on the owner's thread, so a worker thread may call it.
    /// </summary>
    public static class MessageBox
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption,
            MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            Control control = owner as Control;
            if (control != null && control.InvokeRequired)
            {
                return (DialogResult)control.Invoke(new Func<DialogResult>(
                    () => System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon)));
            }
            return System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon);
        }
    }
}
