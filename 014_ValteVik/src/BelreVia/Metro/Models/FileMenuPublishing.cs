/*
 * Holds the user's choices for publishing to five remote targets, with one nested options model
 * per target, each deriving from FileMenuOptionsModel. Every property is backed by a private
 * field, and its setter goes through the inherited Set call with the property's name as a string,
 * so change notification is raised under that name. All five models carry a SelectedAccount, and
 * each adds the selection its target needs, such as a post, a page, a repository resource or a
 * SharePoint container and path. The models only hold state and contain no publishing logic.
 */
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using SOLVARIO.Outputs.Remote.Confluence;
using SOLVARIO.Outputs.Remote.EasyDita;
using SOLVARIO.Outputs.Remote.SharePoint;
using SOLVARIO.Outputs.Remote.Wordpress.Models;
using SOLVARIO.UI.Data;

namespace BelreVia.Metro.Models {
    /// <summary>
    /// Static so it cannot be instantiated; it only groups the nested option models and holds no
    /// state of its own.
    /// </summary>
    public static class FileMenuPublishing {
        #region Nested type: SharePointSaveOptions

        /// <summary>
        /// Collects the account, destination container, folder path and file name for a SharePoint
        /// upload.
        /// </summary>
        public class SharePoint : FileMenuOptionsModel {
            private AccountViewModel _selectedAccount;
            private string _fileName;
            private SharePointContainer _selectedDest;
            private string _selectedPath;

            public SharePoint() {
                // Starts SelectedPath as an empty string rather than null. FileName and
                // SelectedDest stay null until something assigns them.
                SelectedPath = string.Empty;
            }

            public AccountViewModel SelectedAccount {
                get { return _selectedAccount; }
                // The string passed to Set must match the property name exactly, here and in every
                // setter below, so renaming a property means editing this string too.
                set { Set( "SelectedAccount", ref _selectedAccount, value ); }
            }

            /// <summary>
            /// Gets or sets desired file name.
            /// </summary>
            public string FileName {
                get { return _fileName; }
                set { Set( "FileName", ref _fileName, value ); }
            }

            public SharePointContainer SelectedDest {
                get { return _selectedDest; }
                set { Set( "SelectedDest", ref _selectedDest, value ); }
            }

            public string SelectedPath {
                get { return _selectedPath; }
                set { Set( "SelectedPath", ref _selectedPath, value ); }
            }
        }

        #endregion

        #region Nested type: WordpressPostOptions

        /// <summary>
        /// Pairs an account with a target post. HowTo below has the same two members and uses the
        /// same Post type.
        /// </summary>
        public class WordPress : FileMenuOptionsModel {
            private AccountViewModel _selectedAccount;
            private Post _selectedPost;

            public AccountViewModel SelectedAccount {
                get { return _selectedAccount; }
                set { Set( "SelectedAccount", ref _selectedAccount, value ); }
            }

            public Post SelectedPost {
                get { return _selectedPost; }
                set { Set( "SelectedPost", ref _selectedPost, value ); }
            }
        }

        #endregion

        #region Nested type: ConfluencePageOptions

        /// <summary>
        /// Pairs an account with a target Confluence page.
        /// </summary>
        public class Confluence : FileMenuOptionsModel {
            private AccountViewModel _selectedAccount;

            private ConfluencePage _selectedPage;

            public AccountViewModel SelectedAccount {
                get { return _selectedAccount; }
                set { Set( "SelectedAccount", ref _selectedAccount, value ); }
            }

            public ConfluencePage SelectedPage {
                get { return _selectedPage; }
                set { Set( "SelectedPage", ref _selectedPage, value ); }
            }
        }

        #endregion

        #region Nested type: EasyDitaPublishOptions

        /// <summary>
        /// Gathers the account, target resource, recent folders and assets-folder settings for an
        /// EasyDITA publish.
        /// </summary>
        public class EasyDita : FileMenuOptionsModel {
            private AccountViewModel _selectedAccount;
            private RepositoryResource _selectedResource;
            private ObservableCollection<PublishFolderModel> _recentFolders;
            private bool _autogenerateAssetsFolder;
            private RepositoryContainer _assetsFolder;

            public EasyDita() {
                // Defaults to automatic asset-folder generation, so AssetsFolder can stay null
                // until a user turns this off and picks a folder.
                AutogenerateAssetsFolder = true;
            }

            public AccountViewModel SelectedAccount {
                get { return _selectedAccount; }
                set { Set( "SelectedAccount", ref _selectedAccount, value ); }
            }

            public RepositoryResource SelectedResource {
                get { return _selectedResource; }
                set { Set( "SelectedResource", ref _selectedResource, value ); }
            }

            /// <summary>
            /// Null until assigned. The setter replaces the whole collection, so anything bound to
            /// the old instance no longer sees changes.
            /// </summary>
            public ObservableCollection<PublishFolderModel> RecentFolders {
                get { return _recentFolders; }
                set { Set( "RecentFolders", ref _recentFolders, value ); }
            }

            /// <summary>
            /// Gets or sets indication whether assets folder is generated automatically.
            /// </summary>
            public bool AutogenerateAssetsFolder {
                get { return _autogenerateAssetsFolder; }
                set { Set( "AutogenerateAssetsFolder", ref _autogenerateAssetsFolder, value ); }
            }

            /// <summary>
            /// Gets or sets resource image folder (if needed).
            /// </summary>
            public RepositoryContainer AssetsFolder {
                get { return _assetsFolder; }
                set { Set( "AssetsFolder", ref _assetsFolder, value ); }
            }
        }

        #endregion

        #region Nested type: HowToPostOptions

        /// <summary>
        /// Same shape as WordPress: an account plus a selected post.
        /// </summary>
        public class HowTo : FileMenuOptionsModel {
            private AccountViewModel _selectedAccount;
            private Post _selectedPost;

            public AccountViewModel SelectedAccount {
                get { return _selectedAccount; }
                set { Set( "SelectedAccount", ref _selectedAccount, value ); }
            }

            public Post SelectedPost {
                get { return _selectedPost; }
                set { Set( "SelectedPost", ref _selectedPost, value ); }
            }
        }

        #endregion
    }
}
