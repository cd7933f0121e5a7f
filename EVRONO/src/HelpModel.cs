/*
 * Turns help-topic XML into WPF content and topic index data. LoadAndParseHelpTopic fetches one
 * document from the injected topic manager, fills a Topic from its header and appends one styled
 * TextBlock or Image per body element to a new StackPanel. GetCategoriesInfo, SearchTopics and
 * FindTopicByID parse only the header of every topic. They reload all documents on each call, and
 * no parsed result is cached between calls. Styles for the generated controls come from the
 * injected style manager.
 */
namespace EVRONO {
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media.Imaging;
    using System.Xml.Linq;
    
    public sealed class HelpModel {
        // Constants
        private const string TextSection = "textsection";
        /// <summary>
        /// Body element names are matched exactly against these constants; any other element name
        /// is skipped without error.
        /// </summary>
        private const string SubHeaderSection = "subheader";
        private const string ImageSection = "imagesection";
        
        // Member Variables
        private readonly IHelpTopicManager topicManager;
        private readonly IHelpTopicStyleManager styleManager;

        /// <summary>
        /// Initializes a new instance of the HelpModel.
        /// </summary>
        public HelpModel(IHelpTopicManager topicManager, IHelpTopicStyleManager styleManager) {
            this.topicManager = topicManager;
            this.styleManager = styleManager;
        }

        /// <summary>
        /// Any failure inside, such as an unknown id, a missing helpdocument or header element, or
        /// bad image data, comes out as one InvalidOperationException with the cause as its inner
        /// exception.
        /// </summary>
        public Tuple<StackPanel, Topic> LoadAndParseHelpTopic(string topicID) {
            StackPanel topicPanel = new StackPanel();

            // Topic Info
            Topic topicInfo = new Topic();

            // The header is parsed before the body, so a topic with a broken header throws before
            // any body controls are built.
            try {
                XDocument topicXML = topicManager.GetHelpTopic(topicID);

                // Parse Header section
                this.ParseHeaderSection(topicPanel, topicInfo, topicXML, topicID);

                // Parse Body section
                this.ParseBodySection(topicPanel, topicXML);
                
                return new Tuple<StackPanel, Topic>(topicPanel, topicInfo);
            } catch (Exception e) {
                throw new InvalidOperationException("Invalid XML data or topicXML does not exist", e);
            }
        }

        /// <summary>
        /// Categories appear in the order their first topic is met, and topics keep the manager's
        /// order within each category. For example, topics A (Setup), B (Comms) and C (Setup) give
        /// Setup [A, C] and Comms [B].
        /// </summary>
        public List<CategoryInfo> GetCategoriesInfo() {
            List<CategoryInfo> categoryInformation = new List<CategoryInfo>();

            List<string> topics = topicManager.GetAllTopicNames();
            foreach (var id in topics) {
                // Parse header information in the index
                Topic info = this.ParseHeaderSectionForIndexInfoAndTitle(topicManager.GetHelpTopic(id), id);

                // Contains relies on CategoryInfo.Equals, which compares Name only, so a throwaway
                // instance with just the name is enough for the lookup.
                if (categoryInformation.Contains(new CategoryInfo() { Name = info.Category }) == false) {
                    CategoryInfo data = new CategoryInfo();
                    data.Name = info.Category;
                    data.TopicInfo.Add(info);

                    categoryInformation.Add(data);
                } else {
                    // This cannot fail: the else branch runs only when a category with this name
                    // is already in the list.
                    CategoryInfo data = categoryInformation.First(category => {
                        if (category.Name == info.Category) {
                            return true;
                        } else {
                            return false;
                        }
                    });

                    data.TopicInfo.Add(info);
                }
            }
            
            return categoryInformation;
        }

        /// <summary>
        /// Matching is a case-insensitive substring test on the title, then on each keyword. An
        /// empty term matches every topic, and a null term throws.
        /// </summary>
        public List<Topic> SearchTopics(string searchTerm) {
            List<Topic> topics = new List<Topic>();
            string lowerInput = searchTerm.ToLower();

            List<string> allTopics = topicManager.GetAllTopicNames();
            foreach (var id in allTopics) {
                // Parse header information in the index
                Topic info = this.ParseHeaderSectionForIndexInfoAndTitle(topicManager.GetHelpTopic(id), id);

                if (info.TopicTitle.ToLower().Contains(lowerInput)) {
                    topics.Add(info);
                } else {
                    foreach (var keyword in info.Keywords) {
                        if (keyword.ToLower().Contains(lowerInput)) {
                            topics.Add(info);
                            // Stops after the first matching keyword so a topic is added at most
                            // once.
                            break;
                        }
                    }
                }
            }

            return topics;
        }

        /// <summary>
        /// Rebuilds the whole category index, parsing every topic, to find one id. The comparison
        /// is case-sensitive, and the method returns null when no topic has that id.
        /// </summary>
        public Topic FindTopicByID(string id) {
            return this.GetCategoriesInfo().SelectMany(c => { return c.TopicInfo; }).FirstOrDefault(t => { return t.TopicID == id; });
        }

        /// <summary>
        /// Controls are added in the body's element order. A missing body leaves the panel empty,
        /// but a missing helpdocument root throws.
        /// </summary>
        private void ParseBodySection(StackPanel panel, XDocument topicXML) {
            // Body Section
            XElement body = topicXML.Element("helpdocument").Element("body");
            if (body != null) {
                foreach (XElement data in body.Elements()) {
                    // Text Section
                    if (TextSection == data.Name) {
                        TextBlock text = new TextBlock();
                        text.Text = data.Value;
                        text.Style = this.styleManager.GetStyle(HelpTopicStyles.TextSection);
                        text.TextWrapping = TextWrapping.Wrap;
                        text.Margin = new Thickness(0, 0, 0, 7);

                        panel.Children.Add(text);
                    }

                    // Sub Header Section
                    if (SubHeaderSection == data.Name) {
                        TextBlock subHeader = new TextBlock();
                        subHeader.Text = data.Value;
                        subHeader.Style = this.styleManager.GetStyle(HelpTopicStyles.SubHeader);
                        subHeader.Margin = new Thickness(0, 0, 0, 10);

                        panel.Children.Add(subHeader);
                    }

                    // Image Section
                    if (ImageSection == data.Name) {
                        Image image = new Image();

                        // Load the data source for the image
                        using (MemoryStream stream = new MemoryStream((Convert.FromBase64String(data.Value)))) {
                            BitmapImage source = new BitmapImage();

                            // BeginInit/EndInit batch the property settings; OnLoad decodes the
                            // whole image during EndInit, so the bitmap no longer needs the stream
                            // once the using block disposes it.
                            source.BeginInit();
                            source.CreateOptions = BitmapCreateOptions.None;
                            source.CacheOption = BitmapCacheOption.OnLoad;
                            source.StreamSource = stream;
                            source.EndInit();

                            image.Source = source;
                        }

                        image.HorizontalAlignment = HorizontalAlignment.Center;
                        image.Margin = new Thickness(0, 0, 0, 7);

                        panel.Children.Add(image);
                        
                    }
                }
            }
        }

        /// <summary>
        /// Copies the parsed values into the Topic the caller already created, so the caller's
        /// instance is the one that ends up filled.
        /// </summary>
        private void ParseHeaderSection(StackPanel panel, Topic topicInfo, XDocument topicXML, string topicID) {
            // Header Section
            XElement header = topicXML.Element("helpdocument").Element("header");

            Topic index = ParseHeaderSectionForIndexInfoAndTitle(topicXML, topicID);

            topicInfo.Category = index.Category;
            topicInfo.TopicTitle = index.TopicTitle;
            topicInfo.TopicID = index.TopicID;
            topicInfo.Keywords.AddRange(index.Keywords);
        }

        /// <summary>
        /// The header must contain keywords, category and title elements; if any is absent, its
        /// Value access throws a NullReferenceException.
        /// </summary>
        private Topic ParseHeaderSectionForIndexInfoAndTitle(XDocument topicXML, string topicID) {
            Topic topicInfo = new Topic();

            // Header Section
            XElement header = topicXML.Element("helpdocument").Element("header");

            // Keywords
            string words = header.Element("keywords").Value;
            // Keywords are not trimmed, so "count, modes" gives "count" and " modes". An empty
            // keywords element gives a single empty keyword.
            string[] keywords = words.Split(',');
            foreach (var keyword in keywords) {
                topicInfo.Keywords.Add(keyword);
            }

            // Category
            topicInfo.Category = header.Element("category").Value;

            // Title
            topicInfo.TopicTitle = header.Element("title").Value;

            // Topic ID
            topicInfo.TopicID = topicID;

            return topicInfo;
        }

        // Models
        public class CategoryInfo {
            public CategoryInfo() {
                this.TopicInfo = new List<Topic>();
            }

            public string Name { get; set; }

            public List<Topic> TopicInfo { get; set; }

            // Overriden method for Contains() method in GetCategoriesInfo.
            public override bool Equals(object obj) {
                if (obj == null) { return false; }

                CategoryInfo info = obj as CategoryInfo;
                if (info == null) { return false; }

                return this.Name == info.Name;
            }

            // Overriden method for Contains() method in GetCategoriesInfo.
            public override int GetHashCode() {
                return this.Name.GetHashCode();
            }
        }

        public class Topic {
            /// <summary>
            /// Defaults to empty strings and an empty list, so a Topic's text fields and keywords
            /// are never null unless they are set to null later.
            /// </summary>
            public Topic() {
                this.Keywords = new List<string>();
                this.TopicID = string.Empty;
                this.TopicTitle = string.Empty;
                this.Category = string.Empty;
            }

            public string TopicID { get; set; }

            public string TopicTitle { get; set; }

            public string Category { get; set; }

            public List<string> Keywords { get; set; }
        }
    }
}
