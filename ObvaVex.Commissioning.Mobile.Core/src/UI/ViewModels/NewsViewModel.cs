/*
 * Builds the news list from two feeds cached as XML in the registry: a per-application feed and a
 * broadcast feed. The user can filter the list by category. DownloadAndCacheNewsFeed fetches both
 * feeds, trying the UI language and then English, and stores the raw XML only when ParseFeed
 * accepts it. The constructor reads the cache back through the same ParseFeed, which drops expired
 * items and product items for products not managed locally. Read state is kept per item in the
 * registry: NewsAdapter.IsNew reads it and NewsDetailViewModel writes it. Toggling a category
 * raises StatusChanged, and the page then re-queries FilteredNews.
 */
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.ViewModels.BaseClasses;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Components.Entities;
using ObvaVex.Components.Services;
using ObvaVex.Components.ViewModels;
using ObvaVex.CloudServices;
using ObvaVex.CloudServices.Extensions.Contracts;
using ObvaVex.Targeting;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Utils;

namespace ObvaVex.Commissioning.Mobile.UI.ViewModels
{
    public class NewsViewModel : BaseMobileNavigableViewModel
    {
        /// <summary>
        /// These keys are compared with NewsItem.Category. Unread is a filter on read state rather
        /// than a category any item carries.
        /// </summary>
        public const string CATEGORY_UNREAD = "Unread";
        public const string CATEGORY_PRODUCTS = "Products";
        public const string CATEGORY_APPS = "Apps";
        public const string CATEGORY_MAINTENANCE = "Maintenance";
        private List<NewsAdapter> News { get; set;  } = new List<NewsAdapter>();
        /// <summary>
        /// Recomputed on every read, newest PubDate first, so a PropertyChanged for FilteredNews is
        /// enough to refresh the list.
        /// </summary>
        public List<NewsAdapter> FilteredNews => News.Where(n =>
            ShowNews(n)).OrderByDescending(n => n.Item.PubDate).ToList();

        public List<NewsCategoryAdapter> Categories { get; set; }

        public NewsViewModel()
        {
            PageTitle = ApplicaStrings.News;
            // Unread, Apps and Maintenance are always present, and Products only when marketing is
            // shown. Other categories are added below from the feed contents.
            Categories = new List<NewsCategoryAdapter> {
                new NewsCategoryAdapter(CATEGORY_UNREAD),
                    new NewsCategoryAdapter(CATEGORY_APPS),
                    new NewsCategoryAdapter(CATEGORY_MAINTENANCE) };
            if (ApplicationConstants.ShowMarketing)
                Categories.Add(new NewsCategoryAdapter(CATEGORY_PRODUCTS));

            var newsFeed = ParseCachedNewsFeed(RegistryService);
            var broadcastNewsFeed = ParseCachedNewsFeedBroadcast(RegistryService);
            // When neither cache parses, News stays empty, no StatusChanged handlers are attached
            // and none of the registry dates below are written.
            if (newsFeed == null && broadcastNewsFeed == null)
                return;
            // Any exception here is caught and ignored, so News may end up holding only the items
            // added before the failure.
            try
            {
                News = new List<NewsAdapter>();
                News.AddRange(newsFeed?.Items?.Select(x => new NewsAdapter(x)) ?? (new List<NewsAdapter>()));
                News.AddRange(broadcastNewsFeed?.Items?.Select(x => new NewsAdapter(x)) ?? (new List<NewsAdapter>()));
                // Categories that appear in the feeds but are not predefined get their own
                // adapter, whose Text is the raw key. For example, items tagged Apps, Events and
                // Events add just one Events entry.
                News.Select(c => c.Item.Category).Distinct().ForEach(c =>
                {
                    if (!Categories.Any(cat => cat.Key == c))
                        Categories.Add(new NewsCategoryAdapter(c));
                });
                Categories = Categories.ToList();
                foreach (var category in Categories)
                    category.StatusChanged += Categories_StatusChanged;
            }
            catch (Exception)
            {
            }

            // The notifications are queued on the UI thread without waiting, so the constructor
            // returns before the view refreshes.
            IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() =>
            {
                OnPropertyChanged(nameof(News));
                OnPropertyChanged(nameof(FilteredNews));
                OnPropertyChanged(nameof(Categories));
            });
            // The newest PubDate of each feed is stored as its last-read date, and the value only
            // moves forward. With a stored 100 and a feed maximum of 120, 120 is written; with a
            // stored 130 nothing changes. A missing value reads as 0.
            RegistryService.TryGetValue<ulong>("NewsFeedLastReadDate", out ulong lastReadDate, 0);
            var lastDate = newsFeed?.Items?.MaxByOrDefault(i => i.PubDate)?.PubDate;
            if (lastDate != null)
            {
                if (lastReadDate < lastDate)
                    RegistryService.TrySetValue("NewsFeedLastReadDate", lastDate);
            }
            RegistryService.TryGetValue<ulong>("NewsFeedBroadcastLastReadDate", out ulong broadcastLastReadDate, 0);
            var broadcastLastDate = broadcastNewsFeed?.Items?.MaxByOrDefault(i => i.PubDate)?.PubDate;
            if (broadcastLastDate != null)
            {
                if (broadcastLastReadDate < broadcastLastDate)
                    RegistryService.TrySetValue("NewsFeedBroadcastLastReadDate", broadcastLastDate);
            }
            // Unlike the read dates, this is always overwritten: it becomes the newest PubDate
            // across both feeds, or 0 when there are no items.
            RegistryService.TrySetValue("NewsFeedLastNotificationDate", 
                News != null && News.Count > 0 ? News.Max(item => item.Item.PubDate) : 0L);
            
        }

        /// <summary>
        /// IsNew is not cached, so re-raising it lets rows opened in the detail page since the last
        /// appearance drop their new marker.
        /// </summary>
        public void OnAppear()
        {
            News.ForEach(n => n.OnPropertyChanged(nameof(n.IsNew)));
            if (MobileWorkspace.IsInitialized)
                MobileWorkspace.Current.NotifyHasNewsChanged();
        }

        /// <summary>
        /// Rules in order: no filter enabled shows everything. With Unread enabled, read items are
        /// hidden. If Unread is the only filter, the remaining unread items are shown. Otherwise
        /// the item's category must be enabled. With Unread and Apps enabled, an unread Apps item
        /// shows, while a read Apps item and an unread Maintenance item do not. First relies on the
        /// Unread adapter the constructor always adds.
        /// </summary>
        public bool ShowNews(NewsAdapter news)
        {
            var unreadCategory = Categories.First(c => c.Key == CATEGORY_UNREAD);
            if (Categories.Count(c => c.IsEnabled) == 0)
                return true;
            if (unreadCategory.IsEnabled && !news.IsNew)
                return false;
            if (Categories.Count(c => c.Key != CATEGORY_UNREAD && c.IsEnabled) == 0)
                return true;
            return Categories.Where(c => c.IsEnabled).Any(c => c.Key == news.Item.Category);
        }

        /// <summary>
        /// Handlers are attached in the constructor to every category once the feeds are loaded.
        /// This one only re-raises FilteredNews, on the UI thread.
        /// </summary>
        private void Categories_StatusChanged(object sender, EventArgs e)
        {
            IoC.Instance.Resolve<IDispatcherService>().ExecuteOnUiThreadAsync(() =>
            {
                OnPropertyChanged(nameof(FilteredNews));
            });
        }

        /// <summary>
        /// Wraps one NewsItem as a list row, adding image visibility flags and the per-item read
        /// state.
        /// </summary>
        public class NewsAdapter : BaseViewModel
        {
            private bool showImage;
            private bool showPlaceholder;
            private bool showError;

            public string Title => Item.Title;

            /// <summary>
            /// The short preview is preferred, and the full description is used only when the
            /// preview is blank.
            /// </summary>
            public string Description => string.IsNullOrWhiteSpace(Item.Preview)? Item.Description : Item.Preview;

            public string Image => Item.Image;
            
            public string Date => Targeting.DateAndTime.Parse(Item.PubDate.ToString()).ToString(DateUtils.DateFormat);

            public bool IsNew
            {
                get
                {
                    // The value is looked up in the registry on every read, with a default of
                    // true. An item with no stored value counts as unread until the detail page
                    // stores false for it.
                    RegistryService.TryGetValue(RegistryKeys.GetProductKey(nameof(NewsItem), Item.Guid), out bool notViewed, true);
                    return notViewed;
                }
            }

            public bool ShowImage
            {
                get { return showImage; }
                set { SetProperty(ref showImage, value); }
            }
            public bool ShowPlaceholder
            {
                get { return showPlaceholder; }
                set { SetProperty(ref showPlaceholder, value); }
            }
            public bool ShowError
            {
                get { return showError; }
                set { SetProperty(ref showError, value); }
            }
            public NewsItem Item { get; set; }
            private IRegistryService registryService;
            /// <summary>
            /// Resolved from the container on first use and kept for later reads.
            /// </summary>
            private IRegistryService RegistryService =>
                registryService ?? (registryService = IoC.Instance.Resolve<IRegistryService>());

            public NewsAdapter(NewsItem item)
            {
                Item = item;
                // The image and placeholder flags start as opposites, based on whether the item
                // has an image, and ShowError starts false.
                ShowImage = !string.IsNullOrWhiteSpace(Item.Image);
                ShowPlaceholder = string.IsNullOrWhiteSpace(Item.Image);
            }

            /// <summary>
            /// Item is assigned before Appear. The assignment marks the item read and gives the
            /// detail page's properties something to read.
            /// </summary>
            public void OnClick()
            {
                var page = IoC.Instance.Resolve<NewsDetailViewModel>();
                page.ShowInChildPage = true;
                page.Item = Item;
                page.Appear();
            }
        }

        /// <summary>
        /// One filter toggle. It starts disabled, and its Key is matched against item categories.
        /// </summary>
        public class NewsCategoryAdapter : BaseViewModel
        {
            private bool isEnabled;
            public string Key { get; }
            public string Text { get; }
            public bool IsEnabled
            {
                get { return isEnabled; }
                set { SetProperty(ref isEnabled, value); }
            }
            public NewsCategoryAdapter(string key)
            {
                Key = key;
                // Known keys get localized text, and any other key coming from a feed is shown as
                // it is.
                switch (key)
                {
                    case CATEGORY_UNREAD:
                        Text = ApplicaStrings.CategoryUnread;
                        break;
                    case CATEGORY_PRODUCTS:
                        Text = ApplicaStrings.CategoryProducts;
                        break;
                    case CATEGORY_APPS:
                        Text = ApplicaStrings.CategoryApps;
                        break;
                    case CATEGORY_MAINTENANCE:
                        Text = ApplicaStrings.CategoryMaintenance;
                        break;
                    default:
                        Text = key;
                        break;
                }
            }

            /// <summary>
            /// The state flips before StatusChanged is raised, so handlers see the new IsEnabled
            /// value.
            /// </summary>
            public void OnClick()
            {
                IsEnabled = !IsEnabled;
                StatusChanged?.Invoke(this, EventArgs.Empty);
            }

            public event EventHandler StatusChanged;
        }

        /// <summary>
        /// Returns null when no feed has been cached, because ParseFeed maps null XML to null.
        /// </summary>
        public static NewsFeed ParseCachedNewsFeed(IRegistryService registryService)
        {
            registryService.TryGetValue("NewsFeed", out string newsFeedXml, (string)null);
            return ParseFeed(newsFeedXml);
        }

        public static NewsFeed ParseCachedNewsFeedBroadcast(IRegistryService registryService)
        {
            registryService.TryGetValue("NewsFeedBroadcast", out string newsFeedXml, (string)null);
            return ParseFeed(newsFeedXml);
        }

        /// <summary>
        /// Returns null for null XML or for any exception during deserialization or filtering. DTDs
        /// are ignored and no XmlResolver is set, so no external resources are loaded while
        /// reading.
        /// </summary>
        private static NewsFeed ParseFeed(string xml)
        {
            if (xml == null) return null;
            try
            {
                var ser = new XmlSerializer(typeof(NewsFeed));
                using (var stream = new System.IO.StringReader(xml))
                using (var reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                {
                    var feed = (NewsFeed)ser.Deserialize(reader);
                    // Lowercased product ids of the locally managed packages. Projects are
                    // compared lowercased too, so the match ignores case.
                    var products = WorkspacePackageProvider.GetAllLocalManagedPaths().Select(p => p.ProductId.ToLower())
                        .ToArray();
                    // EndDate is compared with this seconds value, so an item is kept only while
                    // EndDate is strictly later: with now at 1000, an EndDate of 1000 is dropped
                    // and 1001 is kept. A Products item is kept only if one of its projects is
                    // managed locally.
                    var now = Targeting.DateAndTime.ToSeconds(DateTime.UtcNow);
                    feed.Items = feed.Items?.Where(item =>
                        (item.Category != CATEGORY_PRODUCTS || item.Projects.Any(p => products.Contains(p.ToLower()))) && (!item.EndDate.HasValue || item.EndDate > (ulong)now))
                        .ToArray();
                    return feed;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The language part of the UI culture picks the file: for example de-CH gives
        /// news/{app}/de.xml. Any non-OK status retries with en.xml. The raw XML is cached only
        /// when it parses, so a bad download leaves the previous cache in place. Because the
        /// unfiltered XML is stored, expiry is evaluated again each time the cache is read.
        /// </summary>
        public static async Task DownloadAndCacheNewsFeed(IRegistryService registryService, IFirebasePerformanceService firebasePerformance = null)
        {
            registryService.TryGetValue("ApplicationName", out string appName, String.Empty);
            var path = $"news/{appName}/{CultureInfo.DefaultThreadCurrentUICulture.Name.Split('-').FirstOrDefault()}.xml";
            var response = await ContentManagerApi.ExtraDownload(path, ApplicationSettings.WelsaliaPublicTenant ?? ContentManagerApi.PUBLIC_TENANT(), firebasePerformance: firebasePerformance);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                path = $"news/{appName}/en.xml";
                response = await ContentManagerApi.ExtraDownload(path, ApplicationSettings.WelsaliaPublicTenant ?? ContentManagerApi.PUBLIC_TENANT(), firebasePerformance: firebasePerformance);
            }
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var newsFeedXml = await response.Content.ReadAsStringAsync();
                if (ParseFeed(newsFeedXml) != null)
                    registryService?.TrySetValue("NewsFeed", newsFeedXml);
            }

            // The broadcast feed follows the same language-then-English fallback. It is fetched
            // whether or not the application feed succeeded.
            path = $"news/Broadcast/{CultureInfo.DefaultThreadCurrentUICulture.Name.Split('-').FirstOrDefault()}.xml";
            response = await ContentManagerApi.ExtraDownload(path, ApplicationSettings.WelsaliaPublicTenant ?? ContentManagerApi.PUBLIC_TENANT(), firebasePerformance: firebasePerformance);
            if (response.StatusCode != System.Net.HttpStatusCode.OK)
            {
                path = $"news/Broadcast/en.xml";
                response = await ContentManagerApi.ExtraDownload(path, ApplicationSettings.WelsaliaPublicTenant ?? ContentManagerApi.PUBLIC_TENANT(), firebasePerformance: firebasePerformance);
            }
            if (response.StatusCode == System.Net.HttpStatusCode.OK)
            {
                var newsFeedXml = await response.Content.ReadAsStringAsync();
                if (ParseFeed(newsFeedXml) != null)
                    registryService?.TrySetValue("NewsFeedBroadcast", newsFeedXml);
            }
            // Runs after both feeds are handled, so the workspace re-checks news against the
            // updated cache.
            if (MobileWorkspace.IsInitialized)
                MobileWorkspace.Current.NotifyHasNewsChanged();
        }
    }

    /// <summary>
    /// XML shape of a feed: root element feed, with each item element mapped into Items.
    /// </summary>
    [Serializable]
    [XmlRoot(ElementName = "feed", IsNullable = false)]
    public class NewsFeed
    {
        [XmlElement("version")]
        public byte Version { get; set; }
        [XmlElement("title")]
        public string Title { get; set; }
        [XmlElement("language")]
        public string Language { get; set; }
        [XmlElement("lastUpdate")]
        public ulong LastUpdate { get; set; }
        [XmlElement("item")]
        public NewsItem[] Items { get; set; }
    }

    /// <summary>
    /// Title, preview, description and actionTitle arrive as Base64-encoded UTF-8 and are decoded
    /// in their setters during deserialization; a value that fails to decode becomes an empty
    /// string. For example SGk= becomes Hi. Guid, category, image and action are taken as they are.
    /// </summary>
    [Serializable]
    public class NewsItem
    {
        [XmlElement("guid")]
        public string Guid { get; set; }
        [XmlElement("category")]
        public string Category { get; set; }
        [XmlIgnore]
        private string _title;
        [XmlElement("title")]
        public string Title { 
            get => _title;
            set
            {
                try
                {
                    _title = Base64Decode(value);
                }
                catch { _title = string.Empty; }
            }
        }
        [XmlIgnore]
        private string _preview;
        [XmlElement("preview")]
        public string Preview
        {
            get => _preview;
            set
            {
                try
                {
                    _preview = Base64Decode(value);
                }
                catch { _preview = string.Empty; }
            }
        }
        [XmlIgnore]
        private string _description;
        [XmlElement("description")]
        public string Description
        {
            get => _description;
            set
            {
                try
                {
                    _description = Base64Decode(value);
                }
                catch { _description = string.Empty; }
            }
        }

        [XmlElement("pubDate")]
        public ulong PubDate { get; set; }
        /// <summary>
        /// Optional: items without an endDate never expire in ParseFeed.
        /// </summary>
        [XmlElement("endDate")]
        public ulong? EndDate { get; set; }
        [XmlElement("image")]
        public string Image { get; set; }
        [XmlIgnore]
        private string _actionTitle;
        [XmlElement("actionTitle")]
        public string ActionTitle {
            get => _actionTitle;
            set
            {
                try
                {
                    _actionTitle = Base64Decode(value);
                }
                catch { _actionTitle = string.Empty; }
            }
        }

        [XmlElement("action")]
        public string Action { get; set; }
        [XmlArray("projects")]
        [XmlArrayItem("project")]
        public string[] Projects { get; set; }

        /// <summary>
        /// Convert.FromBase64String throws on null or malformed input. The property setters turn
        /// either case into an empty string.
        /// </summary>
        public static string Base64Decode(string base64EncodedData)
        {
            var arr = Convert.FromBase64String(base64EncodedData);
            return Encoding.UTF8.GetString(arr);
        }
    }
}
