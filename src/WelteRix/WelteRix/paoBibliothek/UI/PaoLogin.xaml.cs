using LocalizationDemo;
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using WelteRix.xamarinFormsCustomComponents;

namespace WelteRix
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaoLogin : ContentPage
    {
        private paoBibliothek.BibliotekManager bibliotekManager;
        Entry entryUserName;
        Entry entryPassword;
        Label lblRegister;
        CustomCheckbox cutsomCheckbox;
        TranslateExtension translateExt = new TranslateExtension();
        xamarinFormsCustomComponents.PAOInterfaceBuilder paoInterfaceBuilder = new PAOInterfaceBuilder();
        MainScreen mainScreen;
        StackLayout stackLayout2;

        string userNameLabel = "USERNAME_PAO";
        string passwordLabel = "PASSWORD_PAO";
        string rememberMe = "REMEMBER_ME";

        public PaoLogin(MainScreen mainScreen, paoBibliothek.BibliotekManager bibliotekManager)
        {
            InitializeComponent();
            entryUserName = this.FindByName<Entry>("txtUserName");
            entryPassword = this.FindByName<Entry>("txtPassword");
            cutsomCheckbox = this.FindByName<CustomCheckbox>("customCheckbox");
            lblRegister = this.FindByName<Label>("lblSignup");

            if (Application.Current.Properties.ContainsKey(userNameLabel))
            {
                entryUserName.Text = Application.Current.Properties[userNameLabel].ToString();
            }
            if (Application.Current.Properties.ContainsKey(passwordLabel))
            {
                entryPassword.Text = Application.Current.Properties[passwordLabel].ToString();
            }
            if (Application.Current.Properties.ContainsKey(rememberMe))
            {
                // This value is written by saveLoginData from the checkbox state.
                cutsomCheckbox.Checked = (bool)Application.Current.Properties[rememberMe];
            }
            this.mainScreen = mainScreen;
            this.bibliotekManager = bibliotekManager;
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer
            {
                Command = new Command(() => { openSignup(); }),
                NumberOfTapsRequired = 1,
            };
            lblRegister.GestureRecognizers.Add(tapGestureRecognizer);
        }

        private void openSignup()
        {
            // The membership URL comes from the localized text for this key.
            Device.OpenUri(new Uri(translateExt.translate("linkPAOMembership")));
        }

        private void login(Object sender, EventArgs args)
        {
            performLogin();
        }

        private async void performLogin()
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                showLoadingMessage();
            });
            // A null result means the login succeeded; anything else is the message to display.
            String error = await bibliotekManager.performLogin(entryUserName.Text, entryPassword.Text);
            if (error == null)
            {
                if (await bibliotekManager.checkSubscription())
                {
                    openOnlineLibrary();
                }
                else
                {
                    // Without an active subscription the session is ended, and the translated
                    // message replaces the null error so the alert below is shown.
                    bibliotekManager.logout();
                    error = translateExt.translate("SUBSCRIPTION NOT ACTIVE");

                }
            }
            // The overlay is hidden on every outcome, before any alert appears.
            Device.BeginInvokeOnMainThread(() =>
            {
                removeLoadingMessage();
            });
            if (error != null)
            {
                await this.DisplayAlert(translateExt.translate("Error"), error, translateExt.translate("Ok"), translateExt.translate("Cancel"));
            }
        }

        private async void openOnlineLibrary()
        {
            // Capture the login page before pushing, because after PushAsync the last page on the
            // stack is the library page and that would be removed instead.
            Xamarin.Forms.Page page = Navigation.NavigationStack.Last();
            paoBibliothek.UI.PaoBibliothek online = new paoBibliothek.UI.PaoBibliothek(bibliotekManager, mainScreen);
            // Credentials are persisted only after a successful login with an active subscription.
            saveLoginData();
            await Navigation.PushAsync(online);
            Navigation.RemovePage(page);
        }

        private void saveLoginData()
        {
            Application.Current.Properties[rememberMe] = cutsomCheckbox.Checked;

            if (cutsomCheckbox.Checked.Value)
            {
                Application.Current.Properties[userNameLabel] = entryUserName.Text;
                Application.Current.Properties[passwordLabel] = entryPassword.Text;
            }
            else
            {
                // The keys are kept with empty values rather than removed, so the constructor
                // still finds them and fills the fields with empty text.
                Application.Current.Properties[userNameLabel] = "";
                Application.Current.Properties[passwordLabel] = "";
            }

            // Not awaited, so navigation continues while the properties are written.
            Application.Current.SavePropertiesAsync();
        }

        private void closeLogin(Object sender, EventArgs args)
        {
            Xamarin.Forms.Page page = Navigation.NavigationStack.Last();

            Navigation.RemovePage(page);
        }

        private void showLoadingMessage()
        {
            // The overlay is built once and reused on later attempts; afterwards only its
            // visibility changes.
            if(stackLayout2 == null)
            {
                Label label = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, Text = translateExt.translate("Loading"), TextColor = Color.LightGreen };
                ActivityIndicator activityIndicator = new ActivityIndicator { Color = Color.LightGreen, IsVisible = true, IsRunning = true, VerticalOptions = LayoutOptions.CenterAndExpand };
                
                if (paoInterfaceBuilder.isPao)
                {
                    label.TextColor = paoInterfaceBuilder.getPAOColor();
                    activityIndicator.Color = paoInterfaceBuilder.getPAOColor();
                }

                stackLayout2 = new StackLayout
                {
                    Children = { label, activityIndicator }
                    ,
                    VerticalOptions = LayoutOptions.CenterAndExpand
                };
                // Wraps the centred content in a layer that fills the container with black at
                // alpha 130 of 255, about 51% opacity.
                stackLayout2 = new StackLayout
                {
                    Children = {
                        stackLayout2,
                    },
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    BackgroundColor = Color.FromRgba(0, 0, 0, 130)

                };

                btnContainer.Children.Add(stackLayout2);
            }
            this.stackLayout2.IsVisible = true;
        }

        private void removeLoadingMessage()
        {
            // Relies on showLoadingMessage having run first, since stackLayout2 is only created
            // there.
            this.stackLayout2.IsVisible = false;
        }

    }
}
