/*
 * Registers and deregisters this device's push-notification token through DataStore, using a
 * RegisterForPushNotificationModel built from the token and device type. Both operations report
 * their result through their own event, and Register also returns whether it succeeded. Each
 * operation first rejects the call when offline, then when IsBusy is already set. It then holds
 * IsBusy for the duration of the request, and the token passed to the constructor or to
 * UpdateAccessToken is what DataStore uses.
 */
using Caltevia.ConsumerApi;
using Caltevia.ConsumerApi.Models;
using Plugin.Connectivity;
using System;
using System.Net;
using System.Threading.Tasks;

namespace Caltevia.ViewModels
{
    public class RegisterPNTokenViewModel : BaseViewModel
    {
        public RegisterPNTokenViewModel(string accessToken)
        {
            DataStore.SetAccessToken(accessToken);
        }

        public void UpdateAccessToken(string accessToken)
        {
            DataStore.SetAccessToken(accessToken);
        }

        public event EventHandler<RegisterDeviceForPNCompleteEventArgs> RegisterDeviceForPushNotificationsCompleted;
        public event EventHandler<RegisterDeviceForPNCompleteEventArgs> DeregisterDeviceForPushNotificationsCompleted;
        /// <summary>
        /// Returns true only when the response's Result is true. It returns false when offline,
        /// busy, given a null response, or on any exception.
        /// </summary>
        public async Task<bool> Register(string registrationToken, string deviceType)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                RegisterDeviceForPushNotificationsCompleted?.Invoke(this, new RegisterDeviceForPNCompleteEventArgs(false, HttpStatusCode.ServiceUnavailable));
                return false;
            }

            // A busy call returns false without raising the completion event.
            if (IsBusy)
                return false;

            var isSuccess = false;

            IsBusy = true;
            try
            {
                var registerForPushNotificationModel = new RegisterForPushNotificationModel();
                registerForPushNotificationModel.RegistrationToken = registrationToken;
                registerForPushNotificationModel.DeviceType = deviceType;

                var response = await DataStore.RegisterDeviceForPushNotifications(registerForPushNotificationModel);
                // A null response raises no event and leaves isSuccess false.
                if (response != null)
                {
                    // IsBusy is cleared before raising the event, so a handler that runs
                    // synchronously sees the view model as free. The finally block clears it again
                    // on every path.
                    IsBusy = false;
                    isSuccess = response.Result;
                    RegisterDeviceForPushNotificationsCompleted?.Invoke(this, new RegisterDeviceForPNCompleteEventArgs(response.Result, response.StatusCode));
                }
            }
            catch (Exception)
            {
                RegisterDeviceForPushNotificationsCompleted?.Invoke(this, new RegisterDeviceForPNCompleteEventArgs(false, HttpStatusCode.BadRequest));
            }
            finally
            {
                IsBusy = false;
            }
            return isSuccess;
        }

        /// <summary>
        /// Mirrors Register but reports its outcome only through
        /// DeregisterDeviceForPushNotificationsCompleted, which reuses the registration event-args
        /// type.
        /// </summary>
        public async Task Deregister(string registrationToken, string deviceType)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                DeregisterDeviceForPushNotificationsCompleted?.Invoke(this, new RegisterDeviceForPNCompleteEventArgs(false, HttpStatusCode.ServiceUnavailable));
                return;
            }

            // A call while busy returns silently, and a null response below also raises no event.
            if (IsBusy)
                return;

            IsBusy = true;

            try
            {
                var registerForPushNotificationModel = new RegisterForPushNotificationModel();
                registerForPushNotificationModel.RegistrationToken = registrationToken;
                registerForPushNotificationModel.DeviceType = deviceType;

                var response = await DataStore.DeregisterDeviceForPushNotifications(registerForPushNotificationModel);
                if (response != null)
                {
                    IsBusy = false;
                    DeregisterDeviceForPushNotificationsCompleted?.Invoke(this, new RegisterDeviceForPNCompleteEventArgs(response.Result, response.StatusCode));
                }
            }
            catch (Exception)
            {
                DeregisterDeviceForPushNotificationsCompleted?.Invoke(this, new RegisterDeviceForPNCompleteEventArgs(false, HttpStatusCode.BadRequest));
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
