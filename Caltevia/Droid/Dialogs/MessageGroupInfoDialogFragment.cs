/*
 * Shows the users of one chat group in a dialog list. NewInstance stores the group as a JSON
 * string in the argument bundle. OnCreate deserializes it into a ChatGroup. OnCreateView then
 * binds that group's ChatUsers to a list adapter, so it relies on OnCreate having run first, which
 * the fragment lifecycle provides.
 */
using System;
using System.Linq;
using System.Text;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V7.Widget;
using Android.Util;
using Android.Views;
using Android.Widget;
using FFImageLoading;
using Caltevia.ConsumerApi.Models;
using Caltevia.Droid.Adapters;
using Caltevia.Droid.Helpers;
using Newtonsoft.Json;

namespace Caltevia.Droid.Dialogs
{
    public class MessageGroupInfoDialogFragment : Android.Support.V4.App.DialogFragment
    {
        public const string DialogMessageGroupInfo = "dialog_message_group_info";
        public const string ArgMessageGroup = "message_group";

        Context context;
        MessageGroupInfoListAdapter adapter;

        ChatGroup messageGroup;

        /// <summary>
        /// The JSON goes into Arguments rather than a field, so the framework can hand it back when
        /// it recreates the fragment.
        /// </summary>
        public static MessageGroupInfoDialogFragment NewInstance(string messageGroupString)
        {
            var messageGroupInfoDialog = new MessageGroupInfoDialogFragment { Arguments = new Bundle() };
            messageGroupInfoDialog.Arguments.PutString(ArgMessageGroup, messageGroupString);
            return messageGroupInfoDialog;
        }
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            // Tablets, where the isTablet resource is true, get no title bar and the custom
            // message style. SetStyle only has an effect before the dialog is created.
            if (Resources.GetBoolean(Resource.Boolean.isTablet)) // when padding is enabled customize message box with tablet style
                SetStyle((int)DialogFragmentStyle.NoTitle, Resource.Style.Caltevia_Dialog_Message); // must be called from OnCreate

            context = this.Activity;

            if (Arguments != null)
            {
                var messageGroupString = Arguments.GetString(ArgMessageGroup);
                // Json.NET rebuilds the ChatGroup from the string that NewInstance put into the
                // bundle.
                this.messageGroup = JsonConvert.DeserializeObject<ChatGroup>(messageGroupString);
            }
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.dialog_message_info, container, false);

            TextView btnCancel = (TextView)view.FindViewById(Resource.Id.btn_cancel);
            btnCancel.Click += (object s, EventArgs arg) =>
            {
                Dismiss();
            };

            ListView listView = view.FindViewById<ListView>(Resource.Id.list_users);
            adapter = new MessageGroupInfoListAdapter(context);
            listView.Adapter = adapter;
            // The adapter is attached first, and the group's users are loaded into it last.
            adapter.SetItems(messageGroup.ChatUsers);

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
        }
    }
}
