using Guardian.PCL.Helpers;
using Guardian.PCL.Models;
using Xamarin.Forms;

namespace Guardian
{
    // A chat message as a row of MyDataTemplateSelector's list: who wrote it, its text (kept encrypted) and its time
    public abstract class ChatViewCell : ViewCell
    {
        readonly Label message = new Label();
        readonly Label date = new Label { FontSize = 10 };

        protected ChatViewCell(string sender, LayoutOptions side)
        {
            View = new StackLayout { Padding = 10, HorizontalOptions = side, Children = { new Label { Text = sender, FontAttributes = FontAttributes.Bold }, message, date } };
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var model = BindingContext as ChatMessageModel;
            message.Text = model?.Message.DecryptString();
            date.Text = model?.FormatedDate;
        }
    }

    // the parent's messages
    public class OutgoingViewCell : ChatViewCell
    {
        public OutgoingViewCell() : base("Você", LayoutOptions.End) { }
    }

    // the child's messages
    public class IncomingViewCell : ChatViewCell
    {
        public IncomingViewCell() : base("Filho", LayoutOptions.Start) { }
    }
}
