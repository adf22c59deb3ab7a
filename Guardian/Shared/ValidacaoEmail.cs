using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Guardian.Shared
{
    // Paints the e-mail red while it is not a valid address; the pages refuse a red e-mail
    public class ValidacaoEmail : Behavior<Entry>
    {
        static readonly Regex Email = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        protected override void OnAttachedTo(Entry entry)
        {
            entry.TextChanged += OnTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(entry);
        }

        static void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            ((Entry)sender).TextColor = Email.IsMatch(e.NewTextValue?.Trim() ?? "") ? Color.Default : Color.Red;
        }
    }
}
