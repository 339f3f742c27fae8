/*
 * Runs a multi-page license wizard with six paths: install a typed key online or offline, request
 * an evaluation key, request a free key, view the current license, or edit network proxy settings.
 * Wizard_Next runs when the user presses Next; it picks the next page from the current page's
 * choices and captures the typed key. Wizard_PageChanged resets each page as it is entered. For
 * the view, evaluation and free pages it does the license or network work on a background task and
 * posts the results back through the dispatcher. Four fields carry state between pages: the
 * offline flag, the two evaluation form values and the current license key. The click and
 * text-changed handlers keep each page's Next, Back and Finish buttons in step with its inputs.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using Microsoft.Identity.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xceed.Wpf.Toolkit;
using Xceed.Wpf.Toolkit.Core;

namespace LicenseApplication
{       
    /// <summary>
    /// Encoding helper used to build the body of the evaluation request.
    /// </summary>
    static class Extensions
    {
        /// <summary>
        /// Encodes the string as UTF-8 bytes and then as Base64; for example "AB" becomes bytes
        /// 0x41 0x42 and then "QUI=".
        /// </summary>
        public static string ToBase64_UTF8(this string val)
        {
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(val));
        }
    }

    public partial class MainWindow : Window
    {
        /// <summary>
        /// Loads the application icon from the package resources, halves it, and shares that one
        /// bitmap as the header image of the pages listed below.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();

            var logoImageUri = new Uri("pack://application:,,,/sg_icon_128.ico");
            var logoImage = new BitmapImage(logoImageUri);
            // TransformedBitmap properties may only be set between BeginInit and EndInit; the 0.5
            // scale halves both axes, so a 128 by 128 frame shows at 64 by 64.
            var logoBitmapSource = new TransformedBitmap();
            logoBitmapSource.BeginInit();
            logoBitmapSource.Source = logoImage;
            logoBitmapSource.Transform = new ScaleTransform(0.5, 0.5);
            logoBitmapSource.EndInit();

            this.LicenseSelection.HeaderImage = logoBitmapSource;
            this.InstallPelretorTitlePage.HeaderImage = logoBitmapSource;
            this.InstallPelretorTitleNoInternetLicenseRequestPage.HeaderImage = logoBitmapSource;
            this.InstallPelretorFreeEulaPage.HeaderImage = logoBitmapSource;
            this.InstallPelretorFreePage.HeaderImage = logoBitmapSource;
            this.ChangeNetworkProxySettingsPage.HeaderImage = logoBitmapSource;
            this.ViewPelretorLicensePage.HeaderImage = logoBitmapSource;
        }

        /// <summary>
        /// True only after the offline response page has been passed with Next. The view-page task
        /// reads it to choose between showing the installed license and activating online. Entering
        /// the title, evaluation or free pages resets it to false, and so does pressing Next on the
        /// selection page.
        /// </summary>
        private bool inOfflineMode = false;
        /// <summary>
        /// Trimmed copies of the evaluation form fields; both must be non-empty before the form
        /// page allows Next, and both are sent in the evaluation request.
        /// </summary>
        private string evalCompanyString = string.Empty;
        private string evalUseCaseString = string.Empty;
        /// <summary>
        /// Key typed on the title page or returned by the evaluation or free service; the view page
        /// shows it in preference to the stored license's key, and entering an unlisted page clears
        /// it.
        /// </summary>
        private string currentLicenseKey = string.Empty;
        
        /// <summary>
        /// Handles the wizard's Next before it moves, so setting CurrentPage.NextPage here decides
        /// where this same step lands. It never cancels the event. If no radio button on the
        /// selection page is checked, the page keeps whatever NextPage it already had.
        /// </summary>
        private void Wizard_Next(object sender, CancelRoutedEventArgs e)
        {
            var w = sender as Wizard;
            if (w != null)
            { 
                if (w.CurrentPage.Name == "LicenseSelection")
                {
                    inOfflineMode = false;

                    if (this.OptionInstallRadioButton.IsChecked.Value == true)
                    {
                        w.CurrentPage.NextPage = this.InstallPelretorTitlePage;
                    }
                    else if (this.OptionEvalRadioButton.IsChecked.Value == true)
                    {
                        w.CurrentPage.NextPage = this.InstallPelretorEvalFormPage;
                    }
                    else if (this.OptionFreeRadioButton.IsChecked.Value == true)
                    {
                        w.CurrentPage.NextPage = this.InstallPelretorFreeEulaPage;
                    }
                    else if (this.OptionViewRadioButton.IsChecked.Value == true)
                    {
                        w.CurrentPage.NextPage = this.ViewPelretorLicensePage;
                    }
                    else if (this.OptionProxyRadioButton.IsChecked.Value == true)
                    {
                        w.CurrentPage.NextPage = this.ChangeNetworkProxySettingsPage;
                    }
                }
                else if (w.CurrentPage.Name == "InstallPelretorTitlePage")
                {
                    // The key is captured now, so the view page still has it after the text box is
                    // cleared on the offline path.
                    currentLicenseKey = this.InstallPelretorTitleLicenseKeyTextBox.Text; 
                    if (this.InstallPelretorTitleNoInternetCheckBox.IsChecked.Value == true)
                    {
                        // Clears both offline text boxes and disables Next until a pasted response
                        // parses; InstallPelretorTitleNoInternetLicenseResponseTextBox_TextChanged
                        // re-enables it.
                        this.InstallPelretorTitleNoInternetLicenseRequestTextBox.Text = string.Empty;
                        this.InstallPelretorTitleNoInternetLicenseResponseTextBox.Text = string.Empty;
                        this.InstallPelretorTitleNoInternetLicenseRequestPage.CanSelectNextPage = false;
                        w.CurrentPage.NextPage = this.InstallPelretorTitleNoInternetLicenseRequestPage;
                    }
                    else
                    {
                        // The online path goes straight to the view page, whose entry handler
                        // activates and installs the key.
                        w.CurrentPage.NextPage = this.ViewPelretorLicensePage;
                    }
                }
                else if (w.CurrentPage.Name == "InstallPelretorTitleNoInternetLicenseRequestPage")
                {
                    // Set before leaving, so the view page reads the license installed here
                    // instead of activating online.
                    inOfflineMode = true;
                    // Parses the pasted response again. Next was only enabled once it parsed, so
                    // normally a license is installed here. The key box is cleared first, while
                    // currentLicenseKey still holds the key for display.
                    var license = LicenseUtility.ParseLicense(this.InstallPelretorTitleNoInternetLicenseResponseTextBox.Text);
                    if (license != null)
                    {
                        this.InstallPelretorTitleLicenseKeyTextBox.Text = string.Empty;

                        LicenseUtility.InstallLicense(license, false);
                    }
                }
            }
        }

        /// <summary>
        /// Runs after the current page has changed, in either direction, and initialises whichever
        /// page was entered; pages not named below fall to the final branch.
        /// </summary>
        private void Wizard_PageChanged(object sender, RoutedEventArgs e)
        {
            var w = sender as Wizard;
            if (w != null)
            {
                if (w.CurrentPage.Name == "InstallPelretorTitlePage")
                {
                    inOfflineMode = false;

                    // Resets Next and hides the offline checkbox, then recomputes them from any
                    // text already in the box. For example, returning via Back with a node-locked
                    // key shows the checkbox again and enables Next.
                    this.InstallPelretorTitlePage.CanSelectNextPage = false;
                    this.InstallPelretorTitleNoInternetCheckBox.IsChecked = false;
                    this.InstallPelretorTitleNoInternetCheckBox.Visibility = Visibility.Hidden;
                    this.InstallPelretorTitleLicenseKeyTextBox.Focus();

                    UpdateLicenseKeyNextButton();
                }
                else if (w.CurrentPage.Name == "InstallPelretorTitleNoInternetLicenseRequestPage")
                {
                    // Builds the offline request from the typed key; the user copies it out and
                    // pastes the reply into the response box on the same page.
                    var licenseRequest = LicenseUtility.CreateLicenseRequest(this.InstallPelretorTitleLicenseKeyTextBox.Text);
                    this.InstallPelretorTitleNoInternetLicenseRequestTextBox.Text = licenseRequest;
                }
                else if (w.CurrentPage.Name == "ViewPelretorLicensePage")
                {
                    // The busy indicator covers the page until the background task posts its
                    // result; each branch below ends by clearing it and showing the panel.
                    this.ViewPelretorLicenseBusyIndicator.IsBusy = true;
                    this.ViewPelretorLicenseStackPanel.Visibility = Visibility.Hidden;
                    // License loading and activation run off the UI thread. Every control update
                    // goes through Dispatcher.Invoke, because WPF controls may only be touched on
                    // the thread that created them.
                    Task.Run(() =>
                    {
                         // Offline: Wizard_Next has already installed the pasted license, so it is
                         // only reloaded for display.
                         if (this.inOfflineMode == true)
                        { 
                            var installedLicense = LicenseUtility.LoadLicense();
                            if (installedLicense != null)
                            { 
                                // The key shown is currentLicenseKey if set, else the installed
                                // key, else "N/A". Type and valid-to date appear only when the
                                // status is Valid. For example, with a typed key and an invalid
                                // status, the key is shown and both other fields read "N/A".
                                Application.Current.Dispatcher.Invoke(new Action(() => { this.ViewPelretorLicenseLicenseStatusTextBox.Text = LicenseUtility.GetLicenseStatusMessage(installedLicense.Status, false); this.ViewPelretorLicenseLicenseKeyTextBox.Text = (!string.IsNullOrEmpty(currentLicenseKey)) ? currentLicenseKey : (!string.IsNullOrEmpty(installedLicense.Key)) ? installedLicense.Key : "N/A"; this.ViewPelretorLicenseLicenseTypeTextBox.Text = (installedLicense.Status == LicenseStatus.Valid) ? installedLicense.Type : "N/A"; this.ViewPelretorLicenseLicenseValidToDateTextBox.Text = (installedLicense.Status == LicenseStatus.Valid) ? installedLicense.ValidToDate.ToShortDateString() : "N/A"; this.ViewPelretorLicenseBusyIndicator.IsBusy = false; this.ViewPelretorLicenseStackPanel.Visibility = Visibility.Visible; }));
                            }
                            else
                            { 
                                Application.Current.Dispatcher.Invoke(new Action(() => { this.ViewPelretorLicenseLicenseStatusTextBox.Text = "No license installed"; this.ViewPelretorLicenseBusyIndicator.IsBusy = false; this.ViewPelretorLicenseStackPanel.Visibility = Visibility.Visible; })); 
                            }
                        }
                        else
                        {
                            // Online: use a License holding just the typed key, or fall back to
                            // the installed license when no key was typed.
                            License license = null;
                           
                            if (string.IsNullOrEmpty(currentLicenseKey) == false)
                            {
                                license = new License
                                { 
                                    Key = this.currentLicenseKey
                                };
                            }
                            else 
                            { 
                                // License key not supplied, asume is already installed and use key from existing
                                license = LicenseUtility.LoadLicense();
                            }

                            // A license whose Type string equals the Nodelocked name is shown as
                            // loaded, without activation. Any other license is activated by its
                            // key, and the result replaces it.
                            if (license != null)
                            {
                                // Check that the license has not already been activated
                                if (license.Type != LicenseType.Nodelocked.ToString())
                                {
                                    license = LicenseUtility.ActivateLicense(license.Key);
                                    // Only a Valid activation result is installed, but an invalid
                                    // result is still displayed with its status message.
                                    if (license.Status == LicenseStatus.Valid)
                                    {
                                        LicenseUtility.InstallLicense(license, true);
                                    }
                                }

                                // Same display rules as the offline branch, applied to the
                                // activated or loaded license.
                                Application.Current.Dispatcher.Invoke(new Action(() => { this.ViewPelretorLicenseLicenseStatusTextBox.Text = LicenseUtility.GetLicenseStatusMessage(license.Status, false); this.ViewPelretorLicenseLicenseKeyTextBox.Text = (!string.IsNullOrEmpty(currentLicenseKey)) ? currentLicenseKey : (!string.IsNullOrEmpty(license.Key)) ? license.Key : "N/A"; this.ViewPelretorLicenseLicenseTypeTextBox.Text = (license.Status == LicenseStatus.Valid) ? license.Type : "N/A"; this.ViewPelretorLicenseLicenseValidToDateTextBox.Text = (license.Status == LicenseStatus.Valid) ? license.ValidToDate.ToShortDateString() : "N/A"; this.ViewPelretorLicenseBusyIndicator.IsBusy = false; this.ViewPelretorLicenseStackPanel.Visibility = Visibility.Visible; }));
                            }
                            else
                            { 
                                // Reached when no key was typed and no license could be loaded.
                                Application.Current.Dispatcher.Invoke(new Action(() => { this.ViewPelretorLicenseLicenseStatusTextBox.Text = "No license installed"; this.ViewPelretorLicenseBusyIndicator.IsBusy = false; this.ViewPelretorLicenseStackPanel.Visibility = Visibility.Visible; })); 
                            }
                        }
                    });
                }
                else if (w.CurrentPage.Name == "InstallPelretorEvalEulaPage")
                {
                    // Each visit disables Next, unchecks the agreement and reloads the agreement
                    // text. The TextRange spans the whole document, so Load replaces its previous
                    // contents.
                    this.InstallPelretorEvalEulaPage.CanSelectNextPage = false;
                    this.InstallPelretorEvalEulaCheckBox.IsChecked = false;

                    // The manifest resource name is the default namespace plus the file name;
                    // GetManifestResourceStream returns null when the name does not match an
                    // embedded resource.
                    using (var agreementStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("LicenseApplication.PelretorTitleEvaluation_20191030.rtf"))
                    {
                        var textRange = new TextRange(this.InstallPelretorEvalEulaRichTextBox.Document.ContentStart, this.InstallPelretorEvalEulaRichTextBox.Document.ContentEnd);
                        textRange.Load(agreementStream, DataFormats.Rtf);
                    }
                }
                else if (w.CurrentPage.Name == "InstallPelretorEvalPage")
                {
                    // Back, Next and Finish are all disabled while the request runs, so the user
                    // cannot leave mid-request. Only the failure path restores Back and Finish;
                    // success navigates away itself.
                    inOfflineMode = false;

                    this.InstallPelretorEvalPage.CanSelectPreviousPage = false;
                    this.InstallPelretorEvalPage.CanSelectNextPage = false;
                    this.InstallPelretorEvalPage.CanFinish = false;
                    this.InstallPelretorEvalBusyIndicator.IsBusy = true;
                    this.InstallPelretorEvalStackPanel.Visibility = Visibility.Hidden;
                    
                    Task.Run(() =>
                    {
                        var success = false;
                        string errorMessage = string.Empty;

                        try
                        { 
                            // Requests the service's access_as_user scope plus email for the
                            // signed-in account.
                            var scopes = new string[] { "api://YOUR_EVAL_CLIENT_ID/access_as_user", "email" };

                            // Uses the multi-tenant common v2.0 authority; the true argument asks
                            // the library to validate that authority.
                            var clientApplication = PublicClientApplicationBuilder.Create("YOUR_EVAL_CLIENT_ID")
                                .WithAuthority(new System.Uri("https://login.microsoftonline.com/common/v2.0"), true).Build();

                            // Opens the interactive sign-in; .Result blocks this background thread
                            // until a token is returned or the attempt fails.
                            var results = clientApplication.AcquireTokenInteractive(scopes).ExecuteAsync().Result;

                            using (var client = new System.Net.Http.HttpClient())
                            { 
                                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", results.AccessToken);
                                // The form is serialised to JSON and then Base64-encoded. For
                                // example, Company "A" and UseCase "B" give
                                // {"Company":"A","UseCase":"B"}, and its Base64 form is the
                                // request body.
                                var form = new { Company = evalCompanyString, UseCase = evalUseCaseString };

                                var content = new StringContent(JsonConvert.SerializeObject(form).ToBase64_UTF8());

                                var response = client.PostAsync("https://eval-license-request.example/Eval/LicenseKey", content).Result;
                                // success is set before parsing, so a malformed body throws into
                                // the catch block and overwrites errorMessage; no failure text is
                                // shown in that case.
                                if (response.IsSuccessStatusCode == true)
                                {
                                    success = true;

                                    var responseContent = response.Content.ReadAsStringAsync().Result;
                                    // The dynamic JObject lets the returned LicenseKey property be
                                    // read by name.
                                    dynamic responseJson = JObject.Parse(responseContent);

                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        // Setting CurrentPage directly raises PageChanged for the
                                        // view page. With inOfflineMode false, that page then
                                        // activates and installs this key.
                                        this.currentLicenseKey = responseJson.LicenseKey;
                                        w.CurrentPage = this.ViewPelretorLicensePage;
                                    }));
                                }
                                else
                                {
                                    // Records the HTTP status name, for example "ErrorCode:
                                    // Unauthorized".
                                    errorMessage = $"ErrorCode: {response.StatusCode}";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Failures inside .Result arrive wrapped in an AggregateException, so
                            // the inner exception's message is appended to show the real cause.
                            errorMessage = $"Exception: {ex.Message} {((ex.InnerException != null) ? ex.InnerException.Message : string.Empty)}";
                        }

                        // Failure leaves the user on this page with the message shown. Back and
                        // Finish are re-enabled and Next stays disabled.
                        if (success == false)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                this.InstallPelretorEvalStackPanel.Visibility = Visibility.Visible;
                                this.InstallPelretorEvalTextBox.Text = $"Failed to acquire a Pelretor Eval license. Please try again.\n\n{errorMessage}";
                                this.InstallPelretorEvalBusyIndicator.IsBusy = false;
                                this.InstallPelretorEvalPage.CanSelectPreviousPage = true;
                                this.InstallPelretorEvalPage.CanSelectNextPage = false;
                                this.InstallPelretorEvalPage.CanFinish = true;
                            }));
                        }
                    });
                }
                else if (w.CurrentPage.Name == "InstallPelretorFreeEulaPage")
                {
                    // Same reset as the evaluation agreement page, loading the free agreement text
                    // instead.
                    this.InstallPelretorFreeEulaPage.CanSelectNextPage = false;
                    this.InstallPelretorFreeEulaCheckBox.IsChecked = false;

                    using (var agreementStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("LicenseApplication.PelretorFree_20191010.rtf"))
                    {
                        var textRange = new TextRange(this.InstallPelretorFreeEulaRichTextBox.Document.ContentStart, this.InstallPelretorFreeEulaRichTextBox.Document.ContentEnd);
                        textRange.Load(agreementStream, DataFormats.Rtf);
                    }
                }
                else if (w.CurrentPage.Name == "InstallPelretorFreePage")
                {
                    // Mirrors the evaluation flow, but requests only the API scope and fetches the
                    // key with a GET that has no body.
                    inOfflineMode = false;

                    this.InstallPelretorFreePage.CanSelectPreviousPage = false;
                    this.InstallPelretorFreePage.CanSelectNextPage = false;
                    this.InstallPelretorFreePage.CanFinish = false;
                    this.InstallPelretorFreeBusyIndicator.IsBusy = true;
                    this.InstallPelretorFreeStackPanel.Visibility = Visibility.Hidden;

                    Task.Run(() =>
                    {
                        var success = false;
                        string errorMessage = string.Empty;
                    
                        try
                        {
                            const string clientId = "YOUR_FREE_CLIENT_ID";

                            var scopes = new string[] { "api://YOUR_FREE_API_ID/access_as_user" };

                            var clientApplication = PublicClientApplicationBuilder.Create(clientId)
                                .WithAuthority(new System.Uri("https://login.microsoftonline.com/common/v2.0"), true).Build();

                            var accounts = clientApplication.GetAccountsAsync().Result;

                            var results = clientApplication.AcquireTokenInteractive(scopes).ExecuteAsync().Result;

                            using (var client = new System.Net.Http.HttpClient())
                            {
                                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", results.AccessToken);

                                // The bearer token alone identifies the requester; no form data is
                                // sent.
                                var response = client.GetAsync("https://free-license-request.example/Free/LicenseKey").Result;
                                if (response.IsSuccessStatusCode == true)
                                {
                                    success = true;

                                    var responseContent = response.Content.ReadAsStringAsync().Result;
                                    dynamic responseJson = JObject.Parse(responseContent);

                                    Application.Current.Dispatcher.Invoke(new Action(() =>
                                    {
                                        // As in the evaluation flow, this jump triggers activation
                                        // on the view page.
                                        this.currentLicenseKey = responseJson.LicenseKey;
                                        w.CurrentPage = this.ViewPelretorLicensePage;
                                    }));
                                }
                                else
                                {
                                    errorMessage = $"ErrorCode: {response.StatusCode}";
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Inner exception text is appended for the same AggregateException
                            // reason as in the evaluation flow.
                            errorMessage = $"Exception: {ex.Message} {((ex.InnerException != null) ? ex.InnerException.Message : string.Empty)}";
                        }
                        
                        // Same recovery as the evaluation failure path: message shown, Back and
                        // Finish enabled, Next disabled.
                        if (success == false)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() =>
                            {
                                this.InstallPelretorFreeStackPanel.Visibility = Visibility.Visible;
                                this.InstallPelretorFreeTextBox.Text = $"Failed to acquire a Pelretor Free license. Please try again.\n\n{errorMessage}";
                                this.InstallPelretorFreeBusyIndicator.IsBusy = false;
                                this.InstallPelretorFreePage.CanSelectPreviousPage = true;
                                this.InstallPelretorFreePage.CanSelectNextPage = false;
                                this.InstallPelretorFreePage.CanFinish = true;
                            }));
                        }
                    });
                }
                else if (w.CurrentPage.Name == "ChangeNetworkProxySettingsPage")
                {
                    // Each visit reloads the saved settings into the controls, discarding any
                    // unsaved edits from a previous visit.
                    var networkProxySettings = NetworkProxySettings.LoadSettings();

                    this.NetworkProxyCheckBox.IsChecked = networkProxySettings.Enabled;
                    this.NetworkProxyAddressTextBox.Text = networkProxySettings.Address;
                    this.NetworkProxyPortTextBox.Text = networkProxySettings.Port;

                    // The list is cleared before adding, so repeated visits do not stack duplicate
                    // "HTTP" entries; HTTP is the only type offered and is always selected.
                    this.NetworkProxyTypeComboBox.Items.Clear();
                    this.NetworkProxyTypeComboBox.Items.Add("HTTP");

                    this.NetworkProxyTypeComboBox.SelectedIndex = 0;

                    this.NetworkProxyAuthCheckBox.IsChecked = networkProxySettings.UseCredentials;
                    this.NetworkProxyUsernameTextBox.Text = networkProxySettings.Username;
                    this.NetworkProxyPasswordTextBox.Text = networkProxySettings.Password;

                    // Sets which fields are enabled from the two checkboxes just loaded. Save is
                    // then disabled last, after all the loads above, so the page opens with
                    // nothing to save.
                    UpdateNetworkProxySettings();

                    this.NetworkProxySaveButton.IsEnabled = false;
                }
                else
                {
                    // Entering any other page, such as the selection page or the evaluation form,
                    // drops the key state. A new flow therefore never starts with a stale key.
                    this.InstallPelretorTitlePage.CanSelectNextPage = false;
                    this.currentLicenseKey = string.Empty;
                    this.InstallPelretorTitleLicenseKeyTextBox.Text = string.Empty;
                }
            }
        }

        /// <summary>
        /// Re-evaluates the key on every edit, so the Next button and offline checkbox track the
        /// key type as it is typed.
        /// </summary>
        private void InstallPelretorTitleLicenseKeyTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            UpdateLicenseKeyNextButton();
        }

        /// <summary>
        /// Hands the link's URI to Process.Start; marking the event handled stops the hyperlink
        /// from also trying to navigate inside the window.
        /// </summary>
        private void LicenseActivationHyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void InstallPelretorTitleNoInternetCheckBox_Click(object sender, RoutedEventArgs e)
        {
            UpdateLicenseKeyNextButton();
        }

        /// <summary>
        /// The offline checkbox is visible only for a Nodelocked key. Next is enabled for Timebased
        /// or Nodelocked keys and disabled for any other type, which also hides the checkbox. For
        /// example, a Timebased key hides the checkbox and enables Next, while an unrecognised key
        /// disables both.
        /// </summary>
        private void UpdateLicenseKeyNextButton()
        {
            var type = License.GetLicenseType(this.InstallPelretorTitleLicenseKeyTextBox.Text);
            this.InstallPelretorTitleNoInternetCheckBox.Visibility = (type == LicenseType.Nodelocked) ? Visibility.Visible : Visibility.Hidden;

            if (this.InstallPelretorTitleNoInternetCheckBox.Visibility == Visibility.Visible)
            {
                if (this.InstallPelretorTitleNoInternetCheckBox.IsChecked.Value == true)
                {
                    this.InstallPelretorTitlePage.CanSelectNextPage = type == LicenseType.Nodelocked;
                }
                else if (type == LicenseType.Timebased || type == LicenseType.Nodelocked)
                {
                    this.InstallPelretorTitlePage.CanSelectNextPage = true;
                }
                else
                {
                    this.InstallPelretorTitlePage.CanSelectNextPage = false;
                    this.InstallPelretorTitleNoInternetCheckBox.Visibility = Visibility.Hidden;
                }
            }
            else if (type == LicenseType.Timebased || type == LicenseType.Nodelocked)
            {
                this.InstallPelretorTitlePage.CanSelectNextPage = true;
            }
            else
            {
                this.InstallPelretorTitlePage.CanSelectNextPage = false;
                this.InstallPelretorTitleNoInternetCheckBox.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Next on the agreement page simply follows the agreement checkbox.
        /// </summary>
        private void InstallPelretorEvalEulaCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.InstallPelretorEvalEulaPage.CanSelectNextPage = this.InstallPelretorEvalEulaCheckBox.IsChecked;
        }

        /// <summary>
        /// Same rule for the free agreement page.
        /// </summary>
        private void InstallPelretorFreeEulaCheckBox_Click(object sender, RoutedEventArgs e)
        {
            this.InstallPelretorFreeEulaPage.CanSelectNextPage = this.InstallPelretorFreeEulaCheckBox.IsChecked;
        }

        /// <summary>
        /// Toggling the proxy switch updates which fields are enabled and marks the settings as
        /// unsaved.
        /// </summary>
        private void NetworkProxyCheckBox_Click(object sender, RoutedEventArgs e)
        {
            UpdateNetworkProxySettings();
            this.NetworkProxySaveButton.IsEnabled = true;
        }

        /// <summary>
        /// Toggling authentication does the same for the credential fields.
        /// </summary>
        private void NetworkProxyAuthCheckBox_Click(object sender, RoutedEventArgs e)
        {
            UpdateNetworkProxySettings();
            this.NetworkProxySaveButton.IsEnabled = true;
        }

        /// <summary>
        /// Proxy fields are enabled only while the proxy is on, and credential fields need both
        /// checkboxes. For example, with the proxy on and authentication off, address, port, type
        /// and the auth checkbox are enabled, but username and password are not.
        /// </summary>
        private void UpdateNetworkProxySettings()
        {
            this.NetworkProxyAddressTextBox.IsEnabled = this.NetworkProxyCheckBox.IsChecked.Value;
            this.NetworkProxyPortTextBox.IsEnabled = this.NetworkProxyCheckBox.IsChecked.Value;
            this.NetworkProxyTypeComboBox.IsEnabled = this.NetworkProxyCheckBox.IsChecked.Value;
            this.NetworkProxyAuthCheckBox.IsEnabled = this.NetworkProxyCheckBox.IsChecked.Value;
            this.NetworkProxyUsernameTextBox.IsEnabled = this.NetworkProxyCheckBox.IsChecked.Value && this.NetworkProxyAuthCheckBox.IsChecked.Value;
            this.NetworkProxyPasswordTextBox.IsEnabled = this.NetworkProxyCheckBox.IsChecked.Value && this.NetworkProxyAuthCheckBox.IsChecked.Value;
        }

        /// <summary>
        /// Saves exactly what the controls show, including text in disabled fields; the port is
        /// kept as text. Save is then disabled until the next change.
        /// </summary>
        private void NetworkProxySaveButton_Click(object sender, RoutedEventArgs e)
        {
            var networkProxySettings = new NetworkProxySettings
            {
                Enabled = this.NetworkProxyCheckBox.IsChecked.Value,
                Address = this.NetworkProxyAddressTextBox.Text,
                Port = this.NetworkProxyPortTextBox.Text,
                UseCredentials = this.NetworkProxyAuthCheckBox.IsChecked.Value,
                Username = this.NetworkProxyUsernameTextBox.Text,
                Password = this.NetworkProxyPasswordTextBox.Text
            };

            networkProxySettings.SaveSettings();

            this.NetworkProxySaveButton.IsEnabled = false;
        }

        /// <summary>
        /// Any edit to a proxy text field marks the settings as unsaved.
        /// </summary>
        private void NetworkProxy_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.NetworkProxySaveButton.IsEnabled = true;
        }

        /// <summary>
        /// Next on the offline page is enabled only while the pasted text parses into a license;
        /// Wizard_Next parses it again before installing.
        /// </summary>
        private void InstallPelretorTitleNoInternetLicenseResponseTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            var license = LicenseUtility.ParseLicense(this.InstallPelretorTitleNoInternetLicenseResponseTextBox.Text);
            this.InstallPelretorTitleNoInternetLicenseRequestPage.CanSelectNextPage = license != null;
        }

        /// <summary>
        /// Both fields are trimmed, so input made only of spaces counts as empty and keeps Next
        /// disabled until both fields have text.
        /// </summary>
        private void EvalCompany_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.evalCompanyString = this.EvalCompany.Text.Trim();
            this.InstallPelretorEvalFormPage.CanSelectNextPage = (!string.IsNullOrEmpty(this.evalCompanyString) && !string.IsNullOrEmpty(this.evalUseCaseString));
        }

        /// <summary>
        /// Same rule as the company field; each handler re-checks both values, because either field
        /// may be edited last.
        /// </summary>
        private void EvalUseCase_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.evalUseCaseString = this.EvalUseCase.Text.Trim();
            this.InstallPelretorEvalFormPage.CanSelectNextPage = (!string.IsNullOrEmpty(this.evalCompanyString) && !string.IsNullOrEmpty(this.evalUseCaseString));
        }
    }
}
