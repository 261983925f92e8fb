/*
 * Loads one wizard page and shows it. A page is chosen by id, by the wizard's configured starting
 * page, or as the first page, and a language is picked from the translation file in the wizard
 * folder. The page's visible elements and buttons are exposed through adapters, and compare pages
 * also list configuration changes. LoadPage must run before OnAppearing, because OnAppearing reads
 * Page and CurrentLanguage. Visibility conditions are evaluated with System.Linq.Dynamic.Core
 * after parameter values are substituted into them, and the results are cached in a static
 * dictionary that OnAppearing clears.
 */
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Threading.Tasks;
using Pribero.Compiler.DataModel;
using ObvaVex.Targeting;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class WizardViewModel : BaseMobileNavigableViewModel
    {
        #region Fields

        private RangeObservableCollection<WizardElementAdapter> elements = [];

        private RangeObservableCollection<ParametersCompareViewModel.ChangeAdapter> compareElements = [];

        private bool isVisibleEmptyMessage;
        /// <summary>
        /// Set on the first OnAppearing call so that the element lists are built only once per view
        /// model instance.
        /// </summary>
        private bool loaded;

        #endregion //Fields


        #region Properties

        public WizardPage Page { get; set; }

        public RangeObservableCollection<WizardElementAdapter> Elements { get => elements; }

        public List<WizardElementAdapter> Buttons { get; set; }

        public RangeObservableCollection<ParametersCompareViewModel.ChangeAdapter> CompareElements { get => compareElements; }

        /// <summary>
        /// If CurrentLanguage is null or has no entry for the key, the raw key is shown. If Page is
        /// null, the result is an empty string.
        /// </summary>
        public string Title => GetLocalizedTextFromKey(CurrentLanguage, Page?.Title);

        public string Description => GetLocalizedTextFromKey(CurrentLanguage, Page?.Description);

        /// <summary>
        /// Null when the page has no background; otherwise the relative path is resolved against
        /// the wizard folder.
        /// </summary>
        public string Background => !string.IsNullOrWhiteSpace(Page?.Background) ? PathUtils.Combine(MobileWorkspace.Current.Paths.WizardFolder, Page?.Background) : null;

        public bool ShowTitle
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Title)) return false;
                return true;
            }
        }

        public bool ShowSubtitle
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Description)) return false;
                return true;
            }
        }

        public bool ShowBackground
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Background)) return false;
                return true;
            }
        }

        /// <summary>
        /// A null Buttons list makes the comparison null, so the result is false.
        /// </summary>
        public bool ShowButtons => Buttons?.Count() > 0;

        public bool IsTypeList => Page?.Type == PageType.List;

        public bool IsTypeDetail => Page?.Type == PageType.Details;

        public bool IsTypeCompare => Page?.Type == PageType.Compare;

        public bool IsVisibleEmptyMessage
        {
            get { return isVisibleEmptyMessage; }
            set { SetProperty(ref isVisibleEmptyMessage, value); }
        }

        public WizardElementAdapter DetailImage { get; set; }

        public Language CurrentLanguage { get; set; }

        #endregion //Properties


        /// <summary>
        /// Load Page
        /// </summary>
        /// <param name="page">Page id</param>
        /// <returns>Return null if OK, Message if KO</returns>
        public string LoadPage(string page) => LoadPage(MobileWorkspace.Current.Wizard.Pages.FirstOrDefault(p => p.ID == page));

        /// <summary>
        /// Load Page
        /// </summary>
        /// <param name="page">Page to load</param>
        /// <returns>Return null if OK, Message if KO</returns>
        public string LoadPage(WizardPage page)
        {
            // Selection order: the given page, else the first page when no starting page is
            // configured, else the page whose ID equals the starting page. An unknown id passed to
            // the string overload gives null here, so the starting page is used instead.
            if (page != null)
                Page = page;
            else if (string.IsNullOrWhiteSpace(MobileWorkspace.Current.Wizard?.Global?.StartingPage))
                Page = MobileWorkspace.Current.Wizard?.Pages?.FirstOrDefault();
            else
                Page = MobileWorkspace.Current.Wizard?.Pages.FirstOrDefault(p => p.ID == MobileWorkspace.Current.Wizard?.Global.StartingPage);

            // Returning here skips language loading and leaves Buttons and DetailImage as they
            // were.
            if (Page == null)
                return ApplicaStrings.Error;

            //Load languages
            var transPath = Directory.GetFiles(MobileWorkspace.Current.Paths.WizardFolder, "*.sti18n", SearchOption.TopDirectoryOnly)?.FirstOrDefault();
            // Only the first .sti18n file at the top level of the wizard folder is read. When
            // there is none, CurrentLanguage keeps its earlier value.
            if (transPath != null)
            {
                var i18ns = InternationalizationData.Load(transPath);

                if (i18ns?.Languages != null && i18ns.Languages.Length > 0)
                {
                    // Preference order: the language whose name matches the UI culture's
                    // two-letter code ignoring case (a culture of "it-IT" matches a language named
                    // "it"), then the language with a blank name, then the first language.
                    var lang = (i18ns.Languages.FirstOrDefault(l => l.Name?.ToUpperInvariant() == CultureInfo.DefaultThreadCurrentUICulture.TwoLetterISOLanguageName.ToUpperInvariant()) ??
                        i18ns.Languages.FirstOrDefault(l => string.IsNullOrWhiteSpace(l.Name)) ?? i18ns.Languages.FirstOrDefault());
                    this.CurrentLanguage = Language.Parse(lang);
                }
            }

            // Set after the language is chosen so that the title is already localized.
            PageTitle = Title;
            // Button visibility is evaluated here against whatever Exps already holds; the cache
            // is cleared only in OnAppearing.
            Buttons = Page?.Buttons?.Select(e => new WizardElementAdapter(e, CurrentLanguage))?.Where(e => e.IsVisible)?.ToList() ?? [];

            // Takes the first image element of the page and does not apply the visibility filter.
            DetailImage = Page?.Elements?.Where(e => e is WizardImage)?.Select(e => new WizardElementAdapter(e, CurrentLanguage))?.FirstOrDefault();

            return null;
        }


        #region Methods

        public void OnAppearing()
        {
            if (loaded)
                return;

            loaded = true;

            //Load UI
            WizardElementAdapter.Exps.Clear();
            // Clearing Exps first makes the visibility conditions read the current parameter
            // values the first time the page appears.
            LoadElements(Elements, Page?.Elements?.Select(e => new WizardElementAdapter(e, CurrentLanguage))?.Where(e => e.IsVisible)?.ToList() ?? []);
            if (Page?.Type == PageType.Compare)
            {
                var vm = IoC.Instance.Resolve<ParametersCompareViewModel>();
                var path = MobileWorkspace.Current.Paths.WizardFolder + "/" + Page?.Path;
                // UpdateChanges fills vm.Changes, which become the source list for
                // CompareElements.
                vm.CurrentConfiguration = new Configuration(SecuredData<ConfigurationData>.Load(path), MobileWorkspace.Current.Workspace);
                vm.UpdateChanges(false);
                // The callback runs on the background task after all adds have been queued, so the
                // empty message reflects the final change count.
                LoadElements(CompareElements, vm.Changes, () => IsVisibleEmptyMessage = CompareElements.Count() == 0);
            }
        }

        /// <summary>
        /// Fills items on a thread-pool task in batches whose size doubles, so the first rows
        /// appear quickly. Every collection change is dispatched to the UI thread.
        /// </summary>
        private void LoadElements<T>(RangeObservableCollection<T> items, List<T> source, Action OnComplete = null)
        {
            Task.Run(() =>
            {
                try
                {
                    // The clear is queued before any AddRange.
                    IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() => items?.Clear());

                    int blockSize = 1;
                    List<T> tmp = [];

                    for (int i = 0; i < source.Count; i++)
                    {
                        // blockSize doubles at each batch start. With 5 items this yields [0,1],
                        // [2,3], [4]; with 16 items it yields 2, 2, 4, 8.
                        if (i % blockSize == 0)
                        {
                            tmp.Clear();
                            blockSize *= 2;
                        }

                        tmp.Add(source[i]);

                        // The final partial batch is flushed through the i == Count - 1 check.
                        if (i % blockSize == blockSize - 1 || i == source.Count - 1)
                        {
                            // A copy is needed because tmp is cleared and refilled before the
                            // queued UI action may run.
                            var copy = tmp.ToList();
                            IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThread(() => items?.AddRange(copy));
                        }
                    }
                    tmp = null;
                }
                catch { }

                // Exceptions inside the loop are swallowed, and OnComplete still runs afterwards.
                OnComplete?.Invoke();
            });
        }

        /// <summary>
        /// Fallback chain: the translated value, else the key, else an empty string when the key is
        /// null.
        /// </summary>
        public static string GetLocalizedTextFromKey(Language language, string key) => language?.GetValue(key ?? string.Empty) ?? key ?? string.Empty;

        #endregion //Methods


        #region Adapter

        /// <summary>
        /// Wraps one WizardElement with the current language. Its text properties apply to one
        /// element kind each and give empty strings for the others.
        /// </summary>
        public class WizardElementAdapter : BaseViewModel
        {
            public WizardElement Element { get; }

            public Language CurrentLanguage { get; }

            public string Title => GetLocalizedTextFromKey(CurrentLanguage, (Element as WizardPageText)?.Title);

            public string Subtitle => GetLocalizedTextFromKey(CurrentLanguage, (Element as WizardPageText)?.Subtitle);

            public string Text => GetLocalizedTextFromKey(CurrentLanguage, (Element as WizardButton)?.Text);

            /// <summary>
            /// For a non-image element this resolves to the wizard folder itself.
            /// </summary>
            public string Path => PathUtils.Combine(MobileWorkspace.Current.Paths.WizardFolder, (Element as WizardImage)?.Path ?? string.Empty);

            public bool ShowTitle
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(Title)) return false;
                    return true;
                }
            }

            public bool ShowSubtitle
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(Subtitle)) return false;
                    return true;
                }
            }

            public string Parameter => (Element as WizardPageParam)?.Parameter;

            /// <summary>
            /// Picks the first active-profile parameter with that exact name that also has a Watch;
            /// parameters without one are ignored.
            /// </summary>
            public Parameter VisibleParameter => (string.IsNullOrWhiteSpace(Parameter)) ? null :
                MobileWorkspace.Current.ActiveProfile.Parameters.FirstOrDefault(param => param != null && param.Name == Parameter && param.Watch != null);

            public string ParameterName => GetLocalizedTextFromKey(CurrentLanguage, Parameter);

            /// <summary>
            /// The multistate value and the unit symbol are joined by a space.
            /// </summary>
            public string ParameterValue => VisibleParameter is not null ? string.Format("{0} {1}", VisibleParameter.MultistateValue, VisibleParameter.UoMSymbol) : null;


            /// <summary>
            /// Expression evaluation cache for performance
            /// </summary>
            public static Dictionary<string, bool> Exps { get; set; } = [];

            /// <summary>
            /// Replaces each known parameter name in the condition with a format placeholder and
            /// formats the parameter values into the string. The result is evaluated as a boolean
            /// dynamic LINQ expression.
            /// </summary>
            private bool IsVisibleAttribute
            {
                get
                {
                    if (string.IsNullOrWhiteSpace(Element.Visibility)) return true;

                    // Results are keyed by the raw condition text and shared by all adapters.
                    if (Exps.ContainsKey(Element.Visibility))
                        return Exps[Element.Visibility];

                    var cond = Element.Visibility;

                    var prms = MobileWorkspace.Current.ActiveProfile.Parameters.ToList();
                    // Pseudo-parameters let the literals true and false be substituted like any
                    // parameter, as TRUE and FALSE.
                    prms.Add(new ProfileParameter(new Parameter(new ParameterData("true")
                    {
                        Value = "TRUE",
                        DataKind = DataKind.BOOL
                    })));
                    prms.Add(new ProfileParameter(new Parameter(new ParameterData("false")
                    {
                        Value = "FALSE",
                        DataKind = DataKind.BOOL
                    })));

                    // Longer names go first, so a name such as "SpeedMax" is replaced before
                    // "Speed" can match inside it.
                    var orderedPrms = prms.OrderByDescending(p => p.Name.Length).ToList();
                    var expressionParams = new List<string>();

                    var i = 0;
                    foreach (var prm in orderedPrms)
                    {
                        if (cond.Contains(prm.Name, StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Matching ignores case. With "Mode == 2" and Mode valued "3", cond
                            // becomes "{0} == 2" and later "3 == 2". The index i stays aligned
                            // with expressionParams.
                            cond = System.Text.RegularExpressions.Regex.Replace(cond, System.Text.RegularExpressions.Regex.Escape(prm.Name), $"{{{i++}}}", System.Text.RegularExpressions.RegexOptions.IgnoreCase | System.Text.RegularExpressions.RegexOptions.CultureInvariant);

                            // A static Value wins. Otherwise the watch is read and formatted, and
                            // a failed read inserts the text null.
                            var val = (string.IsNullOrWhiteSpace(prm.Value)) ?
                                (prm.Watch?.Read(out var watchValue) == true ? prm.ConvertAndFormatValue(watchValue) : "null") :
                                 prm.Value;
                            expressionParams.Add(val);
                        }
                    }

                    try
                    {
                        var res = (bool?)DynamicExpressionParser.ParseLambda(typeof(bool), string.Format(cond, expressionParams.ToArray())).
                            Compile().DynamicInvoke();

                        // A null result is cached and returned as false.
                        Exps[Element.Visibility] = res ?? false;

                        return res ?? false;
                    }
                    catch (Exception)
                    {
                        //Expression is not well formated - ignore
                        return true;
                    }
                }
            }

            private bool IsVisibleParameter => VisibleParameter != null;

            public bool IsVisible
            {
                get
                {
                    // A parameter element is shown only when its parameter is found and the
                    // condition also holds.
                    if (Element is WizardPageParam)
                        return IsVisibleParameter && IsVisibleAttribute;
                    else
                        return IsVisibleAttribute;
                }
            }

            public bool IsVisibleButton => !string.IsNullOrWhiteSpace(Text);

            public bool HasActions => this.Element?.Actions != null;

            public WizardElementAdapter(WizardElement element, Language currentLanguage)
            {
                Element = element;
                CurrentLanguage = currentLanguage;

                // A parameter element without actions gets one Set action that writes the
                // element's Value to its parameter. Because this changes the shared element, later
                // adapters for it find the action already present.
                if (Element is WizardPageParam ppar)
                {
                    //Create compatibility with xcpro old configurations
                    if (ppar?.Actions == null || ppar.Actions.Length == 0)
                        Element.Actions = [new WizardAction()
                        {
                            Type = ActionType.Set,
                            Param = ppar.Parameter,
                            Value = ppar.Value
                        }];
                }
            }
        }

        #endregion //Adapter

    }
}
