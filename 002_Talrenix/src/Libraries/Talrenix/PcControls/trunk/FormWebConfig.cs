/*
 * Hosts a small web browser window with a toolbar for typed addresses, back, forward, stop,
 * refresh, print preview and exit. Typed input and any start address pass through Navigate, which
 * normalizes the scheme before handing a Uri to the WebBrowser control. The browser's own events
 * then flow back to keep the address box, back/forward buttons, status strip and window title in
 * step with the loaded page.
 */
using System;
using System.Windows.Forms;

namespace Talrenix.Libraries.Talrenix.PcControls.trunk {
    public partial class FormWebConfig : Form {
        string _url;

        /// <summary>
        /// The back and forward buttons start disabled, and only the CanGoBackChanged and
        /// CanGoForwardChanged handlers turn them on again.
        /// </summary>
        public FormWebConfig(string url = null) {
            InitializeComponent();
            _url = url;

            _tbBack.Enabled = false;
            _tbForward.Enabled = false;

            Shown += (OnFormWebConfig_Shown);

            _webBrowser.Navigated += new WebBrowserNavigatedEventHandler(OnNavigated);
            _webBrowser.CanGoBackChanged += new EventHandler(OnCanGoBackChanged);
            _webBrowser.CanGoForwardChanged += new EventHandler(OnCanGoForwardChanged);
            _webBrowser.DocumentTitleChanged += new EventHandler(OnDocumentTitleChanged);
            _webBrowser.StatusTextChanged += new EventHandler(OnStatusTextChanged);
        }
        /// <summary>
        /// Navigation waits until the form is first shown; a null or blank start address leaves the
        /// browser empty and the box at its default text.
        /// </summary>
        void OnFormWebConfig_Shown(object sender, EventArgs e) {
            if (!string.IsNullOrWhiteSpace(_url)) {
                Navigate(_url);
            }
        }

        void OnPrintPreview(object sender, EventArgs e) {
            _webBrowser.ShowPrintPreviewDialog();
        }

        void SelectAllText(object sender, EventArgs e) {
            _tbUrl.SelectAll();
        }

        void OnNavigate(object sender, KeyEventArgs e) {
            if (string.IsNullOrEmpty(_tbUrl.Text)) return;
            // Only Return starts navigation; other keys are ordinary typing.
            if (e.KeyCode == Keys.Return) {
                Navigate(_tbUrl.Text);
            }
        }

        void OnGo(object sender, EventArgs e) {
            if (string.IsNullOrEmpty(_tbUrl.Text)) return;
            Navigate(_tbUrl.Text);
        }

        void Navigate(string address) {
            if (string.IsNullOrWhiteSpace(address)) return;
            if (address.Equals("about:blank")) return;
            if (!address.StartsWith("http://") && !address.StartsWith("https://")) {
                address = "http://" + address;
            }
            // The address box update is queued before the Uri is parsed, so it shows the prefixed
            // text even when parsing throws and nothing loads.
            try {
                BeginInvoke(
                    (MethodInvoker)(() => _tbUrl.Text = address)
                );
                _webBrowser.Navigate(new Uri(address));
            }
            catch (UriFormatException) {
            }
        }

        /// <summary>
        /// Replaces the typed text with the browser's final Url, so a redirect shows its target.
        /// </summary>
        void OnNavigated(object sender, WebBrowserNavigatedEventArgs e) {
            BeginInvoke(
                    (MethodInvoker)(() => _tbUrl.Text = _webBrowser.Url.ToString())
                );
        }

        void OnGoBack(object sender, EventArgs e) {
            _webBrowser.GoBack();
        }

        void OnCanGoBackChanged(object sender, EventArgs e) {
            _tbBack.Enabled = _webBrowser.CanGoBack;
        }

        void OnGoForward(object sender, EventArgs e) {
            _webBrowser.GoForward();
        }

        void OnCanGoForwardChanged(object sender, EventArgs e) {
            _tbForward.Enabled = _webBrowser.CanGoForward;
        }

        void OnStop(object sender, EventArgs e) {
            _webBrowser.Stop();
        }

        void OnRefresh(object sender, EventArgs e) {
            if (string.IsNullOrEmpty(_tbUrl.Text)) return;
            // Url is null until a first page has loaded.
            if (_webBrowser.Url == null) return;
            if (!_webBrowser.Url.Equals("about:blank")) {
                _webBrowser.Refresh();
            }
        }

        void OnStatusTextChanged(object sender, EventArgs e) {
            BeginInvoke(
                (MethodInvoker)(() => _stripStatus.Text = _webBrowser.StatusText)
            );
        }

        void OnDocumentTitleChanged(object sender, EventArgs e) {
            BeginInvoke(
                (MethodInvoker)(() => this.Text = _webBrowser.DocumentTitle)
            );
        }

        void OnExit(object sender, EventArgs e) {
            Close();
        }
    }
}
