/*
 * Picks a list cell layout for chat messages: messages whose type is Parent use the outgoing cell,
 * and all others use the incoming one.
 */
using System;
using Xamarin.Forms;

using Guardian.Shared;
using Guardian.Resources;

using Guardian.PCL.Business;
using Guardian.PCL.Models;
using Guardian.PCL.Enums;

using Xamarin.Forms.Xaml;
using Syncfusion.XForms.ProgressBar;

namespace Guardian
{
    internal class MyDataTemplateSelector : DataTemplateSelector
    {
        readonly DataTemplate incomingDataTemplate;
        readonly DataTemplate outgoingDataTemplate;

        /// <summary>
        /// Both templates are built once here, and the same instances are returned for every item.
        /// </summary>
        public MyDataTemplateSelector()
        {
            incomingDataTemplate = new DataTemplate(typeof(IncomingViewCell));
            outgoingDataTemplate = new DataTemplate(typeof(OutgoingViewCell));
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {

            ChatMessageModel messageVm = item as ChatMessageModel;
            // Items that are not a ChatMessageModel, null included, get no template.
            if (messageVm == null)
                return null;

            
            return messageVm.Type == ChatMessageType.Parent ? outgoingDataTemplate : incomingDataTemplate;
        }


    }
}
