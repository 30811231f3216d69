/*
 * Chat screen for one message group. The group arrives as a JSON string in the fragment arguments
 * and is parsed in OnCreate; its ChatGroupId keys both the GroupMessageListViewModel and the saved
 * draft text. Loading and posting go through the view model, whose LoadGroupMessageListCompleted
 * and PostMessageCompleted events drive the list, the progress dialog and the error bar. The draft
 * is restored in OnStart and saved in OnStop, and it is cleared only after a post returns OK. Pull
 * to refresh reloads the list, and the toolbar's right icon opens a group details dialog that
 * receives the same JSON string.
 */
using System;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using System.Net;
using Com.Orangegangsters.Github.Swipyrefreshlayout.Library;
using Caltevia.Droid.Adapters;
using Caltevia.Droid.Dialogs;
using Caltevia.Helpers;
using Newtonsoft.Json;
using Caltevia.Droid.Helpers;
using static Caltevia.BaseViewModel;
using System.Globalization;
using Android.Support.V4.Content;
using Caltevia.ConsumerApi.Models;
using Caltevia.ViewModels;

namespace Caltevia.Droid.Fragments
{
    public class MessageFragment : BaseFragment
    {
        /// <summary>
        /// Argument key for the JSON-serialized ChatGroup; NewInstance writes it and OnCreate reads
        /// it back.
        /// </summary>
        public const string ArgMessageGroup = "message_group";

        private Context context;
        private BaseActivity activity;

        private SwipyRefreshLayout refreshLayout;
        private MessageListAdapter listAdapter;
        private ListView listView;
        private View listHeaderView;

        private EditText messageEditView;
        private ImageView messageSendView;

        /// <summary>
        /// The raw JSON is kept alongside the parsed group so the details dialog receives it
        /// unchanged.
        /// </summary>
        private string messageGroupString;
        private ChatGroup messageGroup;
        public GroupMessageListViewModel ViewModel { get; set; }

        /// <summary>
        /// Limits token refresh to one attempt until a load succeeds; a second Unauthorized signs
        /// the user out instead of looping.
        /// </summary>
        private bool TokenAutoRefreshed { get; set; }

        public static MessageFragment NewInstance(string title, string chatGroup)
        {
            MessageFragment fragment = new MessageFragment { Arguments = new Bundle() };

            fragment.Arguments.PutString(ArgTitle, title);
            fragment.Arguments.PutString(ArgMessageGroup, chatGroup);

            return fragment;
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            if (Arguments != null)
            {
                messageGroupString = Arguments.GetString(ArgMessageGroup);

                // OnCreateView, OnStart and OnStop all read messageGroup.ChatGroupId, so the
                // fragment depends on this argument being present; NewInstance always supplies it.
                messageGroup = JsonConvert.DeserializeObject<ChatGroup>(messageGroupString);
            }
        }

        public override View OnCreateView(LayoutInflater inflater,
            ViewGroup container, Bundle savedInstanceState)
        {
            SetToolbarTitle(Title);
            SetToolbarRightText(null);
            SetToolbarRightIcon(Resource.Drawable.ic_group_more);
            DisplayToolBarBackButton(true);
            DisplayBottomNavMenuBar(false);

            View view = inflater.Inflate(Resource.Layout.FragmentMessage, container, false);
            context = Activity;
            activity = (BaseActivity)Activity;

            this.refreshLayout = view.FindViewById<SwipyRefreshLayout>(Resource.Id.messageListRefreshLayout);
            this.listView = view.FindViewById<ListView>(Resource.Id.messageListView);
            refreshLayout.SetColorSchemeColors(ContextCompat.GetColor(context, Resource.Color.calteviaAccent));
            refreshLayout.Refresh += RefreshLayout_Refresh;

            // This header is shown only while the list is empty. It displays today's date as
            // two-digit day and month and a four-digit year, formatted with the invariant culture.
            this.listHeaderView = this.LayoutInflater.Inflate(Resource.Layout.ItemMessageContentDate, listView, false);
            TextView dateTextView = listHeaderView.FindViewById<TextView>(Resource.Id.textViewMessageDate);
            dateTextView.Text = DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);

            this.listAdapter = new MessageListAdapter(context);

            listView.Adapter = this.listAdapter;

            // Message edit section
            this.messageEditView = view.FindViewById<EditText>(Resource.Id.messageEdit);

            messageEditView.ImeOptions = Android.Views.InputMethods.ImeAction.Done;
            // The keyboard Done action and the send icon both call PostMessageAsync; other editor
            // actions are ignored.
            messageEditView.EditorAction += async (s, args) =>
            {
                if (args.ActionId == Android.Views.InputMethods.ImeAction.Done)
                {
                    await PostMessageAsync();
                }
            };

            this.messageSendView = view.FindViewById<ImageView>(Resource.Id.imageViewMessageSent);
            messageSendView.Click += async (sender, e) =>
            {
                await PostMessageAsync();
            };

            // Created once per fragment instance, so the two completion handlers are subscribed a
            // single time across view rebuilds.
            if (ViewModel == null)
            {
                this.ViewModel = new GroupMessageListViewModel(Settings.ProjectId, messageGroup.ChatGroupId, Settings.AccessToken);

                ViewModel.LoadGroupMessageListCompleted += LoadGroupMessageListCompleted;
                ViewModel.PostMessageCompleted += PostMessageCompleted;
            }

            if (activity != null)
            {
                ImageView toolBarIcon = activity.Toolbar.FindViewById<ImageView>(Resource.Id.toolbarRightIcon);
                toolBarIcon.Click += ToolbarIcon_Click;
            }

            return view;
        }

        public override void OnStart()
        {
            base.OnStart();

            // Restores the unsent draft that OnStop saved for this group.
            this.messageEditView.Text = Settings.GetTypedMessage(messageGroup.ChatGroupId);

            if (ViewModel == null)
            {
                return;
            }

            // Loads with a progress dialog only when the view model holds no items; otherwise no
            // request is made here.
            if (ViewModel.Items.Count == 0)
            {
                ShowProgressDialog(context.Resources.GetString(Resource.String.progress_dialog_loading));
                ViewModel.LoadItemsCommand.Execute(null);
            }
        }

        public override void OnStop()
        {
            AppHelper.HideKeyboard(context);
            // The trimmed text is stored per ChatGroupId for OnStart to restore; blank text stores
            // an empty draft.
            Settings.SetTypedMessage(messageGroup.ChatGroupId, this.messageEditView.Text.Trim());

            base.OnStop();
        }

        /// <summary>
        /// Restores the back button and bottom bar on the activity's shared UI and unhooks the
        /// toolbar icon handler that OnCreateView added.
        /// </summary>
        public override void OnDestroyView()
        {
            DismissProgressDialog();
            DisplayToolBarBackButton(false);
            DisplayBottomNavMenuBar(true);

            if (activity != null)
            {
                ImageView toolBarIcon = activity.Toolbar.FindViewById<ImageView>(Resource.Id.toolbarRightIcon);
                toolBarIcon.Click -= ToolbarIcon_Click;
            }

            base.OnDestroyView();
        }

        void ToolbarIcon_Click(object sender, EventArgs args)
        {
            OpenGroupDetailDialogView();
        }

        /// <summary>
        /// Pull to refresh reloads the whole list; the spinner set here is stopped in
        /// LoadGroupMessageListCompleted.
        /// </summary>
        private void RefreshLayout_Refresh(object sender, EventArgs e)
        {
            if (ViewModel == null)
            {
                return;
            }

            DismissErrorBar();
            refreshLayout.Refreshing = true;
            ViewModel.LoadItemsCommand.Execute(null);
        }

        private async void LoadGroupMessageListCompleted(object sender, ItemLoadCompleteEventArgs e)
        {
            // A result that arrives after detach is dropped, leaving TokenAutoRefreshed as it was.
            if (!IsAdded) return;

            DismissProgressDialog();
            DismissErrorBar();
            refreshLayout.Refreshing = false;

            if (e.StatusCode == HttpStatusCode.OK)
            {
                TokenAutoRefreshed = false;
                AddListItems(e.Count);
            }
            else if (e.StatusCode == HttpStatusCode.Unauthorized)
            {
                // First Unauthorized: refresh the token and reload once. The flag is reset by the
                // next successful load, so only an Unauthorized before then signs out.
                if (!TokenAutoRefreshed)
                {
                    TokenAutoRefreshed = true;

                    ShowProgressDialog(GetString(Resource.String.progress_dialog_loading));

                    await RefreshTokenAndReloadData();
                }
                else
                {
                    await activity.DoUserLogoutAsync(false);
                }
            }
            else if (e.StatusCode == HttpStatusCode.Forbidden)
            {
                CalteviaApplication.OpenPropertyListPage(this);
            }
            else
            {
                // With ServiceUnavailable and cached data in the view model, the cached messages
                // are still listed below the error bar.
                if ((e.StatusCode == HttpStatusCode.ServiceUnavailable) && ViewModel.IsCachedData)
                {
                    AddListItems(e.Count);
                }

                ShowErrorBar(e.StatusCode, Utility.GetLoadingErrorMessageforStatusCode(e.StatusCode));
            }
        }

        /// <summary>
        /// Toggles the empty-state header by count. For example, a count of 0 adds the date header
        /// unless one is already present, and a count of 3 removes it. The adapter is then refilled
        /// from ViewModel.Items and the list scrolls to the last row.
        /// </summary>
        private void AddListItems(int count)
        {
            if (count > 0)
            {
                listView.RemoveHeaderView(listHeaderView);
            }
            else
            {
                if (listView.HeaderViewsCount <= 0)
                    listView.AddHeaderView(listHeaderView);
            }

            listAdapter.SetItems(ViewModel.Items, ViewModel.ChatUserId);

            listView.SetSelection(listAdapter.Count - 1);
        }

        /// <summary>
        /// Refreshes the shared token, copies the new Settings.AccessToken into the view model,
        /// then reloads. The reload result comes back through LoadGroupMessageListCompleted with
        /// TokenAutoRefreshed already set, so a second Unauthorized signs the user out.
        /// </summary>
        private async Task RefreshTokenAndReloadData()
        {
            await CalteviaApplication.RefreshAccessTokenAsync();
            ViewModel.UpdateAccessToken(Settings.AccessToken);
            ViewModel.LoadItemsCommand.Execute(null);
        }

        /// <summary>
        /// The keyboard is hidden first, so it closes even when the text is blank; whitespace-only
        /// input then returns without a request.
        /// </summary>
        private async Task PostMessageAsync()
        {
            AppHelper.HideKeyboard(context);

            string message = this.messageEditView.Text.Trim();

            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // The dialog shown here is dismissed in PostMessageCompleted.
            ShowProgressDialog(context.Resources.GetString(Resource.String.progress_dialog_loading));

            await ViewModel.PostMessage(message);
        }

        private void PostMessageCompleted(object sender, ItemPostCompleteEventArgs e)
        {
            if (!IsAdded)
            {
                // Left before the post completed: the draft OnStop saved is the sent text.
                if (e.StatusCode == System.Net.HttpStatusCode.OK)
                    Settings.SetTypedMessage(messageGroup.ChatGroupId, string.Empty);
                return;
            }

            // On OK, both the field and the stored draft are cleared; on any other status the text
            // stays in the field for another try and the error bar explains why.
            DismissProgressDialog();

            if (e.StatusCode == System.Net.HttpStatusCode.OK)
            {
                this.messageEditView.Text = string.Empty;
                Settings.SetTypedMessage(messageGroup.ChatGroupId, string.Empty);
            }
            else
            {
                ShowErrorBar(e.StatusCode, Utility.GetPostErrorMessageforStatusCode(e.StatusCode));
            }
        }

        /// <summary>
        /// The dialog is dismissed before the post starts, so it is gone while the request runs.
        /// </summary>
        private async void PostMessageDialogPositiveHandler(object sender, DialogClickEventArgs e)
        {
            (sender as Android.App.Dialog)?.Dismiss();

            await PostMessageAsync();
        }

        private void DialogNegativeHandler(object sender, DialogClickEventArgs e)
        {
            (sender as Android.App.Dialog)?.Dismiss();
        }

        /// <summary>
        /// Any dialog still registered under the same tag is removed in the same transaction that
        /// shows the new one, so repeated taps do not stack group-info dialogs.
        /// </summary>
        private void OpenGroupDetailDialogView()
        {
            var transaction = FragmentManager.BeginTransaction();

            var prevDialog = FragmentManager.FindFragmentByTag("dialog_message_group_info");

            if (prevDialog != null)
            {
                transaction.Remove(prevDialog);
            }

            MessageGroupInfoDialogFragment dialog = MessageGroupInfoDialogFragment.NewInstance(messageGroupString);
            dialog.Show(transaction, "dialog_message_group_info");
        }
    }
}
