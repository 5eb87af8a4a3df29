/*
 * Connects an application to one Dropbox account and runs file operations on it.
 * GeneratedAuthenticationUrl builds an OAuth token-flow authorize URL with a fresh random state.
 * GenerateAccessToken then calls AskForPermissions on the UI thread. AskForPermissions either
 * reloads an encrypted token saved under ApplicationData or shows a Login dialog, and in both
 * cases builds the shared DropboxClient. The listing, move, create, delete, upload, download,
 * thumbnail and link methods all use that client, so they must come after authentication. A stop
 * flag, set by Stop and polled by GetFilesList, lets another caller end a long file listing early.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Dropbox.Api.Files;
using Dropbox.Api.Team;
using System.Net.Http;
using Dropbox.Api;
using Dropbox.Api.Users;
using System.IO;
using System.Threading;

namespace WELSANIA.Cloud.Dropbox
{
    /// <summary>
    /// Dropbox Manager class
    /// </summary>
    public class DropBoxManager
    {
        /// <summary>
        /// DropBoxClient object
        /// </summary>
        DropboxClient _dbClient;
        /// <summary>
        /// Set only by the constructor; CanAuthenticate requires this and AppSecret to be non-null
        /// before a token is requested.
        /// </summary>
        public string AppKey { get; private set; }
        public string AppSecret { get; private set; }
        /// <summary>
        /// Plain-text token filled by AskForPermissions from the dialog or from decrypted storage;
        /// most operations use a null check on it as their guard, and ClearAll sets it back to
        /// null.
        /// </summary>
        public string AccessTocken { get; private set; }
        public string Uid { get; private set; }
        /// <summary>
        /// Used both as the user agent name in DropboxClientConfig and as the folder under
        /// ApplicationData that holds the saved credentials.
        /// </summary>
        public string AppName { get; private set; }
        /// <summary>
        /// Set by GeneratedAuthenticationUrl; GenerateAccessToken throws while it is null or empty,
        /// and the file operations throw while it is null.
        /// </summary>
        public string AuthenticationUrl { get; private set; }
        public string UserEmail { get; private set; }
        /// <summary>
        /// State value of the most recently generated URL, handed to the Login dialog together with
        /// that URL.
        /// </summary>
        string _oauth2State;
        /// <summary>
        /// Redirect uri
        /// </summary>
        const string RedirectUri = "https://localhost/authorize";
        /// <summary>
        /// Security key
        /// </summary>
        const string SecurityKey = "YOUR_SECURITY_KEY";
        /// <summary>
        /// Cancellation flag set by Stop and read once per listed entry in GetFilesList, which
        /// clears it again when it acts on it.
        /// </summary>
        bool _stopped = false;
        /// <summary>
        /// Raised with a null sender only when GetFilesList returns early because of Stop.
        /// </summary>
        public event EventHandler HasStopped;

        public delegate void ProgressEventHandler(ProgressArgs args);

        /// <summary>
        /// Raised once for every file GetFilesList adds, carrying the running count and the file's
        /// lower-case path.
        /// </summary>
        public event ProgressEventHandler UpdateProgress;
        #region Constructor

        /// <summary>
        /// Constructrot
        /// </summary>
        /// <param name="apiKey">App Key</param>
        /// <param name="apiSecret">App Secret</param>
        /// <param name="applicationName">Application Name</param>
        public DropBoxManager(string apiKey, string apiSecret, string applicationName = "")
        {
            try
            {
                // Only stores the values; nothing touches the network or disk until authentication
                // is requested.
                AppKey = apiKey;
                AppSecret = apiSecret;
                AppName = applicationName;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
        #region Methods

        /// <summary>
        /// Stops operation
        /// </summary>
        public void Stop()
        {
            _stopped = true;
        }
        /// <summary>
        /// Resets event
        /// </summary>
        public void ResetEvent()
        {
            // Clears a Stop that arrived while no listing was running, so the next GetFilesList
            // does not end on its first entry.
            _stopped = false;
        }
        /// <summary>
        /// Creates the Authentication url with the user has granted to the app
        /// </summary>
        public string GeneratedAuthenticationUrl()
        {
            try
            {
                // Format "N" gives 32 hex digits without hyphens; every call makes a new state,
                // which replaces the one later given to the Login dialog.
                _oauth2State = Guid.NewGuid().ToString("N");
                // Token response type asks for the implicit flow, in which the access token comes
                // back directly on the redirect URI instead of a code to exchange.
                Uri authorizeUri = DropboxOAuth2Helper.GetAuthorizeUri(OAuthResponseType.Token, AppKey, RedirectUri,
                                     state: _oauth2State);
                // Kept in the property because GenerateAccessToken and every guarded operation
                // check it.
                AuthenticationUrl = authorizeUri.AbsoluteUri.ToString();
                return authorizeUri.AbsoluteUri.ToString();
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Get Access token
        /// </summary>
        /// <returns>Returns Access Token </returns>
        public string GenerateAccessToken()
        {
            try
            {
                string accessToken = string.Empty;

                // CanAuthenticate either returns true or throws, so an empty result from this
                // method only means that no client exists after AskForPermissions, for example
                // when the dialog was cancelled.
                if (CanAuthenticate())
                {
                    if (string.IsNullOrEmpty(AuthenticationUrl))
                    {
                        throw new Exception("AuthenticationURL is not generated !");
                    }

                    // Dispatcher.Invoke runs AskForPermissions on the WPF UI thread, because it
                    // may open a modal window owned by the main window; Invoke blocks until it
                    // returns, so _dbClient is already set by the check below.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        AskForPermissions();
                    }));

                    if (_dbClient != null)
                    {
                        accessToken = AccessTocken;
                    }
                }
                return accessToken;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Asks for permissions
        /// </summary>
        public DropboxClient AskForPermissions()
        {

            // Same path as in ClearAll, so deleting it there forces the dialog to appear on the
            // next call.
            string credPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), $@"{AppName}\Credentials");
            // Null when nothing is saved under "Drop Box", which selects the interactive login
            // branch.
            var credentials = DriveAuthStore.Load("Drop Box", credPath);
            if (credentials == null)
            {
                // After ShowDialog returns, the code reads only the dialog's Result, AccessToken
                // and Uid.
                Login loginDialog = new Login(AppKey, AuthenticationUrl, _oauth2State)
                {
                    Owner = Application.Current.MainWindow
                };
                 loginDialog.ShowDialog();
                if (loginDialog.Result)
                {
                    AccessTocken = loginDialog.AccessToken;
                    Uid = loginDialog.Uid;
                    // Uses AppName as the user agent and allows one retry on error; the ten-minute
                    // HttpClient timeout gives large transfers time to finish.
                    var cfg = new DropboxClientConfig(AppName, 1);
                    cfg.HttpClient = new HttpClient()
                    {
                        Timeout = TimeSpan.FromMinutes(10)
                    };
                    _dbClient = new DropboxClient(AccessTocken, cfg);

                    // Blocks on the account call, which runs on the UI thread here; the email is
                    // saved together with the Uid.
                    FullAccount account = _dbClient.Users.GetCurrentAccountAsync().GetAwaiter().GetResult();
                    if (account != null)
                    {
                        UserEmail = account.Email;
                    }
                    // Only the token is encrypted with SecurityKey; Uid and email are saved as
                    // given, and the token must be decrypted with the same key when it is loaded
                    // again.
                    credentials = new Dictionary<string, string>
                        {
                            {"Uid", Uid},
                            {"UserEmail", UserEmail},
                            {"AccessTocken", Aes256BitEncryption.GetInstance.EncryptText(AccessTocken,SecurityKey)}
                        };
                    DriveAuthStore.Save("Drop Box", credentials, credPath);
                }
                else
                {
                    // Cancelled login clears the client and identity, so GenerateAccessToken
                    // returns an empty string.
                    _dbClient = null;
                    AccessTocken = string.Empty;
                    Uid = string.Empty;
                }
            }
            else
            {
                // Cached branch makes no account call, so UserEmail is whatever was saved and the
                // token is not checked here; a revoked token only shows up when a later operation
                // fails.
                AccessTocken = Aes256BitEncryption.GetInstance.DecryptText(credentials["AccessTocken"].ToString(), SecurityKey);
                Uid = credentials["Uid"].ToString();
                UserEmail = credentials["UserEmail"].ToString();
                var cfg = new DropboxClientConfig(AppName, 1);
                cfg.HttpClient = new HttpClient()
                {
                    Timeout = TimeSpan.FromMinutes(10)
                };
                _dbClient = new DropboxClient(AccessTocken, cfg);

            }

            // Null after a cancelled login.
            return _dbClient;
        }
        /// <summary>
        /// Gets the files list
        /// </summary>
        /// <param name="path">Path to the folder to get files</param>
        /// <param name="fileCount">File count</param>
        public DriveResponse GetFilesList(string path, int fileCount)
        {
            // Reports every failure through Success and Message instead of throwing; Data holds
            // the file list.
            DriveResponse result = new DriveResponse();
            List<DriveFile> datas = new List<DriveFile>();
            try
            {
                // Same two guards appear in the other operations; they depend on authentication
                // having run first.
                if (AccessTocken == null)
                {
                    throw new Exception("AccessToken not generated !");
                }
                if (AuthenticationUrl == null)
                {
                    throw new Exception("AuthenticationURI not generated !");
                }

                // Recursive listing of the whole subtree under path, without media info; paging is
                // handled inside ListFiles.
                List<global::Dropbox.Api.Files.Metadata> datasToTransfer = ListFiles(path, true, false);
                if (datasToTransfer != null && datasToTransfer.Any())
                {
                    List<ThumbnailArg> thumbnailArgs = new List<ThumbnailArg>();
                    // Deleted entries are skipped, and folders pass through the loop without being
                    // added.
                    foreach (var data in datasToTransfer.Where(c => !c.IsDeleted))
                    {
                        if (_stopped)
                        {
                            // Flag is cleared before returning, so the next listing runs normally
                            // without a ResetEvent call.
                            _stopped = false;
                            result.Success = false;
                            result.Data = null;
                            // this event is added so that the background thread can know about the event and stop execution
                            if (HasStopped != null)
                            {
                                HasStopped(null, new EventArgs());
                            }
                            return result;
                        }


                        // Size is cast from the API's unsigned value to long, and Tag keeps the
                        // original metadata for later use.
                        if (data.IsFile)
                        {
                            DriveFile driveFile = new DriveFile
                            {
                                Name = data.Name,
                                Id = data.AsFile.Id,
                                Extension = System.IO.Path.GetExtension(data.Name).TrimStart('.'),
                                Hash = data.AsFile.ContentHash,
                                Size = (long)data.AsFile.Size,
                                Path = data.AsFile.PathLower,
                                CreatedDate = data.AsFile.ClientModified,
                                ModifiedDate = data.AsFile.ServerModified,
                                Tag = data
                            };

                            datas.Add(driveFile);
                            // fileCount is the caller's starting offset and is passed by value;
                            // for example, starting at 10 with three files reports 11, 12 and 13,
                            // and the caller's variable stays 10.
                            fileCount++;
                            UpdateProgress?.Invoke(new ProgressArgs() { Count = fileCount, FolderName = data.AsFile.PathLower });
                        }
                    }
                    result.Success = true;
                    result.Data = datas;
                }
                else
                {
                    // An empty folder gives Success true with null Data rather than an empty list,
                    // so callers must check for null.
                    result.Success = true;
                    result.Data = null;
                }
            }
            catch (Exception ex)
            {
                // Failures from ListFiles, including ones wrapped in AggregateException, reach the
                // caller only as this message text.
                result.Message = ex.Message;
                result.Success = false;
            }
            return result;
        }


        /// <summary>
        /// Gets the folders list
        /// </summary>


        public List<DriveFolder> GetFoldersList(string path)
        {
            // Builds the tree one level at a time: a non-recursive listing per folder, then a
            // recursive call for each subfolder, so there is one API listing for every folder in
            // the tree.
            List<DriveFolder> datas = new List<DriveFolder>();
            try
            {
                if (AccessTocken == null)
                {
                    throw new Exception("AccessToken not generated !");
                }
                if (AuthenticationUrl == null)
                {
                    throw new Exception("AuthenticationURI not generated !");
                }
                List<global::Dropbox.Api.Files.Metadata> folders = ListFiles(path, false, false);
                if (folders != null && folders.Any())
                {
                    var source1 = folders.Where(c => !c.IsDeleted && c.IsFolder);
                    if (source1 != null && source1.Any())
                    {
                        foreach (var folder in source1)
                        {
                            DriveFolder driveFolder = new DriveFolder()
                            {
                                Name = folder.Name,
                                IsChecked = false,
                                FolderId = folder.AsFolder.Id
                            };
                            // Recursion uses the lower-case path; a subfolder without children
                            // keeps whatever Children value DriveFolder starts with.
                            List<DriveFolder> newCilds = GetFoldersList(folder.PathLower);
                            if (newCilds != null && newCilds.Any())
                            {
                                driveFolder.Children = new List<DriveFolder>();
                                driveFolder.Children.AddRange(newCilds);
                                // Called only after the children are attached.
                                driveFolder.Initialize();
                            }
                            datas.Add(driveFolder);
                        }
                    }
                }
                return datas;
            }
            catch (Exception ex)
            {
                // Unlike the other operations, this method rethrows errors to the caller instead
                // of returning them in a response.
                throw ex;
            }
        }

        /// <summary>
        /// List files in the given path
        /// </summary>
        /// <param name="path">Path to the folder</param>
        /// <param name="isRecursive">Is Recursive</param>
        /// <param name="includeMediaInfo">Include media info</param>
        /// <returns>Returns Metadata List</returns>
        public List<global::Dropbox.Api.Files.Metadata> ListFiles(string path, bool isRecursive, bool includeMediaInfo)
        {
            // Requires _dbClient from AskForPermissions. Fetches the first page, then follows
            // Cursor with ListFolderContinueAsync while HasMore is true, collecting every page;
            // the blocking .Result wraps API errors in AggregateException.
            bool hasmore = true;
            List<global::Dropbox.Api.Files.Metadata> files = new List<global::Dropbox.Api.Files.Metadata>();
            ListFolderArg folderArg = new ListFolderArg(path, isRecursive, includeMediaInfo);
            var files1 = _dbClient.Files.ListFolderAsync(folderArg);
            while (hasmore)
            {
                files.AddRange(files1.Result.Entries);
                hasmore = files1.Result.HasMore;
                if (hasmore)
                {
                    // Each continuation uses the cursor of the page just read.
                    files1 = _dbClient.Files.ListFolderContinueAsync(files1.Result.Cursor);
                }
            }
            return files;
        }
        /// <summary>
        /// Moves given file from one position to another
        /// </summary>
        /// <param name="fromPath"></param>
        /// <param name="toPath"></param>
        /// <returns></returns>
        public DriveResponse MoveFile(string fromPath, string toPath)
        {
            DriveResponse result = new DriveResponse();
            try
            {
                if (AccessTocken == null)
                {
                    throw new Exception("AccessToken not generated !");
                }
                if (AuthenticationUrl == null)
                {
                    throw new Exception("AuthenticationURI not generated !");
                }
                // Only success or failure is reported; the moved item's metadata is discarded.
                var response = _dbClient.Files.MoveV2Async(fromPath, toPath).Result;
                result.Success = true;
            }
            catch (Exception ex) { result.Success = false; result.Message = ex.Message; }
            return result;
        }
        /// <summary>
        /// Creates folder in dropbox
        /// </summary>
        /// <param name="path"></param>
        public DriveResponse CreateFolder(string path)
        {
            DriveResponse result = new DriveResponse();
            try
            {
                if (AccessTocken == null)
                {
                    throw new Exception("AccessToken not generated !");
                }
                if (AuthenticationUrl == null)
                {
                    throw new Exception("AuthenticationURI not generated !");
                }
                // Data receives the new folder's lower-case path as a string.
                CreateFolderArg arg = new CreateFolderArg(path);
                CreateFolderResult folder = _dbClient.Files.CreateFolderV2Async(arg).Result;
                result.Success = true;
                result.Data = folder.Metadata.PathLower;
            }
            catch (Exception ex) { result.Success = false; result.Message = ex.Message; }
            return result;
        }

        /// <summary>
        /// Gets the detais about the given folder
        /// </summary>
        /// <param name="path"></param>
        public bool FolderExists(string path)
        {
            try
            {
                if (AccessTocken == null)
                {
                    throw new Exception("AccessToken not generated !");
                }
                if (AuthenticationUrl == null)
                {
                    throw new Exception("AuthenticationURI not generated !");
                }
                // The listing itself is discarded; only whether the call succeeds matters.
                var list = _dbClient.Files.ListFolderAsync(path, false, false, false, false, true).Result;
                return true;
            }
            catch (AggregateException ex) when ((ex.InnerException as ApiException<ListFolderError>)?.ErrorResponse.AsPath?.Value.IsNotFound == true) { return false; }
        }

        /// <summary>
        /// Deletes the file
        /// </summary>
        /// <param name="path"></param>
        public DriveResponse Delete(string path, bool isTrash)
        {
            DriveResponse result = new DriveResponse();
            try
            {
                if (AccessTocken == null)
                {
                    throw new Exception("AccessToken not generated !");
                }
                if (AuthenticationUrl == null)
                {
                    throw new Exception("AuthenticationURI not generated !");
                }
                // isTrash true uses DeleteV2, which leaves the item recoverable in Dropbox; false
                // removes it permanently.
                if (isTrash)
                {
                    _dbClient.Files.DeleteV2Async(path).Wait();
                    result.Success = true; ;
                }
                else
                {
                    _dbClient.Files.PermanentlyDeleteAsync(path).Wait();
                    result.Success = true;
                }
            }
            catch (Exception ex)
            {
                result.Success = false;
                result.Message = ex.Message;
            }
            return result;
        }
        /// <summary>
        /// Upload the file
        /// </summary>
        /// <param name="uploadfolderPath">Folder Path of the file to upload</param>
        /// <param name="uploadfileName">Name of the file to upload</param>
        /// <param name="sourceFilePath">host file path to upload</param>
        public bool Upload(string uploadfolderPath, string uploadfileName, string sourceFilePath)
        {
            try
            {
                // Has no token guards and reads the whole source file into memory; the remote path
                // is folder plus "/" plus name, and Overwrite mode replaces an existing file.
                using (var fileStream = new MemoryStream(System.IO.File.ReadAllBytes(sourceFilePath)))
                {
                    var createUpload = _dbClient.Files.UploadAsync(
                           uploadfolderPath + "/" + uploadfileName,
                           WriteMode.Overwrite.Instance, body: fileStream).Result;
                }
                return true;
            }
            catch (Exception)
            {
                // Any failure, including a missing client or source file, becomes false with no
                // message.
                return false;
            }
        }
        /// <summary>
        /// Downloads the file
        /// </summary>
        /// <param name="dropboxFolderPath">folder path of the file to download</param>
        /// <param name="dropboxFileName">file name path to download</param>
        /// <param name="downloadFolderPath">Destination folder path</param>
        /// <param name="downloadFileName">Destination file path</param>
        public bool Download(string dropboxFolderPath, string dropboxFileName, string downloadFolderPath, string downloadFileName)
        {
            try
            {
                // Remote path is joined with "/" as in Upload; File.Create replaces any existing
                // local file of the same name.
                var task = _dbClient.Files.DownloadAsync(dropboxFolderPath + "/" + dropboxFileName);
                using (var response = task.Result)
                using (var contentStream = response.GetContentAsStreamAsync().Result)
                using (var targetStream = System.IO.File.Create(System.IO.Path.Combine(downloadFolderPath, downloadFileName)))
                {
                    // The using blocks dispose the target file, content stream and response in
                    // reverse order once the copy ends.
                    contentStream.CopyTo(targetStream);
                }
                return true;
            }
            catch (Exception) { return false; }
        }
        /// <summary>
        /// GetThumbnailBatch
        /// </summary>
        /// <param name="path">Thumb file path</param>
        public byte[] GetThumbnailBatchArg(string path)
        {
            // Requests a single 128x128 JPEG thumbnail for one path; it blocks, and errors are
            // thrown to the caller.
            ThumbnailArg thumbnailArg = new ThumbnailArg(path, ThumbnailFormat.Jpeg.Instance, ThumbnailSize.W128h128.Instance);
            var task = _dbClient.Files.GetThumbnailAsync(thumbnailArg);
            byte[] thumbByte = task.GetAwaiter().GetResult().GetContentAsByteArrayAsync().Result;
            return thumbByte;
        }

        /// <summary>
        /// Gets file link
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string GetFileLink(string path)
        {
            // Returns the short-lived download link issued by the API; errors are thrown to the
            // caller.
            var fileLink = _dbClient.Files.GetTemporaryLinkAsync(path);
            var awaiter = fileLink.GetAwaiter().GetResult();
            return awaiter.Link;
        }
        /// <summary>
        /// Checks if the manager can authenticate against the api
        /// </summary>
        /// <returns></returns>
        public bool CanAuthenticate()
        {
            try
            {
                // Only null is rejected; empty strings pass, and the method either returns true or
                // throws ArgumentNullException.
                if (AppKey == null)
                {
                    throw new ArgumentNullException("AppKey");
                }
                if (AppSecret == null)
                {
                    throw new ArgumentNullException("AppSecret");
                }

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Clears all the values
        /// </summary>
        public void ClearAll()
        {
            // Removes the saved credentials so the next AskForPermissions shows the login dialog;
            // Uid, UserEmail and AuthenticationUrl keep their values.
            _dbClient = null;
            string credPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), $@"{AppName}\Credentials");
            DriveAuthStore.Delete("Drop Box", credPath);
            AccessTocken = null;
        }
        #endregion
    }

}
