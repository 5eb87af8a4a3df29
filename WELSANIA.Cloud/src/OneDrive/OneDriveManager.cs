/*
 * Wraps a OneDrive Graph client for a WPF app: it signs the user in, keeps the tokens encrypted in
 * a per-app credentials store, and lists, creates, moves and deletes drive items. Sign-in starts
 * at GenerateAccessToken, which queues AskForPermissions on the UI dispatcher. That method either
 * reuses a stored refresh token or shows a Login dialog, then Save writes the result back. The
 * file and item methods block the calling thread on the async API and return a DriveResponse with
 * Success, Data and Message instead of throwing. GetFoldersList builds a DriveFolder tree and lets
 * exceptions propagate. A shared _stopped flag, set by Stop, lets a caller cancel a file listing
 * between items, and UpdateProgress reports a running file count.
 */
using WELSANIA.Cloud.OneDrive.Model;
using KoenZomers.OneDrive.Api;
using KoenZomers.OneDrive.Api.Entities;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Threading.Tasks;

namespace WELSANIA.Cloud.OneDrive
{
    public class OneDriveManager
    {
        /// <summary>
        /// Signature of UpdateProgress; the args carry the running file count and the folder path
        /// of the file just added.
        /// </summary>
        public delegate void ProgressEventHandler(ProgressArgs args);

        // Events
        public event EventHandler HasStopped;

        public event ProgressEventHandler UpdateProgress;

        /// <summary>
        /// Key passed to Aes256BitEncryption both when Save encrypts the tokens and when
        /// AskForPermissions decrypts the stored refresh token, so both sides must use the same
        /// value.
        /// </summary>
        private const string SecurityKey = "<security-key>";

        public OneDriveApi OneDriveApi;


        /// <summary>
        /// Set by Stop and read between items by GetRootFiles and GetFilesList, which clear it
        /// again when they act on it.
        /// </summary>
        private bool _stopped;

        public string AppKey { get; private set; }

        public string AppName { get; private set; }

        public string UserName { get; private set; }

        public string AccessToken { get; private set; }

        public string RefreshToken { get; private set; }

        /// <summary>
        /// Filled from the Login dialog or from the API after a refresh; Save stores only its date
        /// part.
        /// </summary>
        public DateTime? TokenExpire { get; private set; }
        public void Stop()
        {
            _stopped = true;
        }

        /// <summary>
        /// Clears a pending Stop so the next listing does not end at its first item.
        /// </summary>
        public void ResetEvent()
        {
            _stopped = false;
        }

        public OneDriveManager(string appClientId, string appName)
        {
            AppKey = appClientId;
            AppName = appName;
            // Only builds the Graph client; no tokens exist until AskForPermissions has run.
            OneDriveApi = new OneDriveGraphApi(appClientId);
        }

        public void GenerateAccessToken()
        {
            try
            {
                if (OneDriveApi != null)
                {
                    // BeginInvoke only queues the sign-in on the UI thread and returns, so the
                    // tokens are not yet set when this method returns. The catch sees only errors
                    // from queuing, not from AskForPermissions itself.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() => { AskForPermissions(); }));
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }

        }

        /// <summary>
        /// Runs as async void, so callers cannot await it or catch its exceptions. Credentials are
        /// read from ApplicationData\{AppName}\Credentials under the "One Drive" key; ClearAll
        /// deletes from the same place.
        /// </summary>
        public async void AskForPermissions()
        {
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var path = Path.Combine(appData, $@"{AppName}\Credentials");

            var data = DriveAuthStore.Load("One Drive", path);

            if (data == null)
            {
                // The returned sign-out URI is not used here.
                OneDriveApi.GetSignOutUri();
                var login = new Login(OneDriveApi);
                login.Owner = Application.Current.MainWindow;
                // Modal; the awaits below run only after the dialog closes.
                login.ShowDialog();

                if (login.Result)
                {
                    RefreshToken = login.RefreshToken;
                    TokenExpire = login.TokenExpire;
                    AccessToken = login.AccessToken;

                    // Used only to read the owner's display name; if the response is null,
                    // UserName keeps its earlier value.
                    var driveResponse = await this.OneDriveApi.GetDrive();

                    if (driveResponse != null)
                    {
                        UserName = driveResponse.Owner.User.DisplayName;
                    }

                    this.Save(path);
                }
                else
                {
                    // A cancelled or failed login leaves an empty token rather than null, and
                    // nothing is saved.
                    AccessToken = string.Empty;
                }
            }
            else
            {
                UserName = data["UserName"];
                // The refresh token is read from the store only when the client has no access
                // token or its expiry time has passed. While the client still holds a valid token,
                // this branch sets only UserName.
                if (!OneDriveApi.AccessTokenValidUntil.HasValue || OneDriveApi.AccessTokenValidUntil.Value < DateTime.Now)
                {
                    RefreshToken = Aes256BitEncryption.GetInstance.DecryptText(data["RefreshToken"], SecurityKey);

                    try
                    {
                        await this.OneDriveApi.AuthenticateUsingRefreshToken(RefreshToken);
                    }
                    catch (Exception)
                    {
                        // An expired or revoked refresh token: forget it and sign in interactively.
                        DriveAuthStore.Delete("One Drive", path);
                        // Not awaited: this call returns at the retry's first await. Because the
                        // store was just deleted, the retry takes the interactive Login path.
                        AskForPermissions();
                        return;
                    }

                    if (OneDriveApi.AccessToken != null)
                    {
                        AccessToken = OneDriveApi.AccessToken.AccessToken;
                        RefreshToken = OneDriveApi.AccessToken.RefreshToken;
                        TokenExpire = OneDriveApi.AccessTokenValidUntil;
                        // Saves again because the refresh may have returned a new refresh token
                        // and expiry.
                        this.Save(path);
                    }
                }
            }
        }

        /// <summary>
        /// Lists only the live files directly under the drive root; folders are skipped, not
        /// descended into. fileCount is the progress number to continue from; it is a copy, so the
        /// caller's variable does not change.
        /// </summary>
        public DriveResponse GetRootFiles(int fileCount)
        {
            var response = new DriveResponse();
            var files = new List<DriveFile>();
            try
            {
                var result = Task.Run(() =>
                {
                    var driveResponse = OneDriveApi.GetAllDriveRootChildren();

                    // Spins until the API task has completed, then reads its Result.
                    while (!driveResponse.IsCompleted)
                    {
                        Application.Current.TryFindResource(new object());
                    }

                    return driveResponse.Result;
                }).Result;

                if (result != null && result.Any())
                {
                    foreach (var item in result.Where(c => c.Deleted == null))
                    {
                        if (_stopped)
                        {
                            // The flag is cleared before returning, so the next listing starts
                            // fresh. Files gathered so far are discarded.
                            _stopped = false;
                            response.Success = false;
                            response.Data = null;

                            HasStopped?.Invoke(null, new EventArgs());
                            return response;
                        }
                        if (item.File != null)
                        {
                            var file = new DriveFile
                            {
                                Name = item.Name,
                                Id = item.Id,
                                Extension = Path.GetExtension(item.Name).TrimStart('.'),
                                Hash = item.File.Hashes.Sha1,
                                Size = item.Size,
                                Path = item.ParentReference.Path + "/" + item.Name,
                                CreatedDate = item.CreatedDateTime.DateTime,
                                ModifiedDate = item.LastModifiedDateTime.DateTime,
                                Tag = item,
                                FileLink = item.WebUrl,
                                ThumbnailLink = item.Thumbnails != null ? item.Thumbnails.FirstOrDefault()?.Medium.Url : string.Empty
                            };
                            files.Add(file);
                            fileCount++;
                            UpdateProgress?.Invoke(new ProgressArgs { Count = fileCount, FolderName = item.ParentReference.Path });
                        }
                    }

                    response.Success = true;
                    response.Data = files;
                }
                else
                {
                    response.Success = true;
                    // An empty or null listing counts as success with null Data, not an empty
                    // list, so callers must check Data for null.
                    response.Data = null;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
            }
            return response;
        }

        /// <summary>
        /// Recursive version of GetRootFiles that takes a folder id in path and descends into every
        /// subfolder. Data is one flat List&lt;DriveFile&gt; for the whole subtree.
        /// </summary>
        public DriveResponse GetFilesList(string path, int fileCount)
        {
            var response = new DriveResponse();
            var files = new List<DriveFile>();
            try
            {
                var result = Task.Run(() =>
                {
                    var driveResponse = OneDriveApi.GetAllChildrenByFolderId(path);

                    while (!driveResponse.IsCompleted)
                    {
                        Application.Current.TryFindResource(new object());
                    }

                    return driveResponse.Result;
                }).Result;

                if (result != null && result.Any())
                {
                    foreach (var item in result.Where(c => c.Deleted == null))
                    {
                        if (_stopped)
                        {
                            _stopped = false;
                            response.Success = false;
                            response.Data = null;

                            HasStopped?.Invoke(null, new EventArgs());
                            return response;
                        }
                        if (item.File != null)
                        {
                            var file = new DriveFile
                            {
                                Name = item.Name,
                                Id = item.Id,
                                Extension = Path.GetExtension(item.Name).TrimStart('.'),
                                Hash = item.File.Hashes.Sha1,
                                Size = item.Size,
                                Path = item.ParentReference.Path + "/" + item.Name,
                                CreatedDate = item.CreatedDateTime.DateTime,
                                ModifiedDate = item.LastModifiedDateTime.DateTime,
                                Tag = item,
                                FileLink = item.WebUrl,
                                ThumbnailLink = item.Thumbnails != null ? item.Thumbnails.FirstOrDefault()?.Medium.Url : string.Empty
                            };
                            files.Add(file);
                            // With fileCount 10 and two files before a subfolder, progress reports
                            // 11 and 12, and the subfolder call then starts from 12.
                            fileCount++;
                            UpdateProgress?.Invoke(new ProgressArgs { Count = fileCount, FolderName = item.ParentReference.Path });
                        }
                        if (item.Folder != null)
                        {
                            // Recurses into the subfolder. Its files are then added to this
                            // level's count, so a sibling that comes after continues from there.
                            var driveResponse = GetFilesList(item.Id, fileCount);
                            // A stopped subtree comes back failed with no Message and has already
                            // cleared the flag and raised HasStopped, so this level stops too. A
                            // failed subtree's files are dropped without ending this level.
                            if (!driveResponse.Success && driveResponse.Message == null)
                            {
                                return driveResponse;
                            }
                            // A successful empty subfolder returns null Data, so it adds nothing
                            // here.
                            if (driveResponse.Success && driveResponse.Data != null)
                            {
                                files.AddRange((List<DriveFile>)driveResponse.Data);
                                fileCount += ((List<DriveFile>)driveResponse.Data).Count;
                            }
                        }
                    }
                    response.Success = true;
                    response.Data = files;
                }
                else
                {
                    response.Success = true;
                    response.Data = null;
                }
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
            }
            return response;
        }

        /// <summary>
        /// Builds the folder tree from the drive root: only live folders are kept, and files are
        /// ignored. Exceptions are rethrown to the caller instead of being wrapped in a
        /// DriveResponse.
        /// </summary>
        public List<DriveFolder> GetFoldersList()
        {
            var list = new List<DriveFolder>();
            try
            {
                // GetAwaiter().GetResult() rethrows the API's own exception rather than an
                // AggregateException.
                var result = Task.Run(() => OneDriveApi.GetAllDriveRootChildren()).GetAwaiter().GetResult();
                if (result != null && result.Any())
                {
                    foreach (var item in result.Where(c => c.Deleted == null && c.Folder != null))
                    {
                        // Every folder starts unchecked; folders with no subfolders keep Children
                        // unset.
                        var folder = new DriveFolder { Name = item.Name, IsChecked = false, FolderId = item.Id };
                        if (item.Folder.ChildCount > 0)
                        {
                            // Run on the thread pool so the awaits inside do not wait for the
                            // UI thread that this call blocks.
                            var children = Task.Run(() => GetFoldersList(item.Id)).GetAwaiter().GetResult();
                            if (children.Any())
                            {
                                folder.Children = new List<DriveFolder>();
                                folder.Children.AddRange(children);
                                // Called only after Children is filled, and only when there is at
                                // least one subfolder.
                                folder.Initialize();
                            }
                        }

                        list.Add(folder);
                    }
                }
                return list;
            }
            catch (Exception)
            {
                throw;
            }
        }


        /// <summary>
        /// Lists the live subfolders of the folder whose id is given, descending into those whose
        /// ChildCount is above zero. Each such subtree is fetched concurrently.
        /// </summary>
        public async Task<List<DriveFolder>> GetFoldersList(string path)
        {
            var folders = new List<DriveFolder>();
            try
            {
                var children = await OneDriveApi.GetAllChildrenByFolderId(path);
                if (children != null && children.Any())
                {
                    // Sized for every live folder, but only folders with children take a slot. For
                    // example, with 3 folders of which 1 has children, slots 1 and 2 stay null.
                    var tasks = new Task[children.Count(c => c.Deleted == null && c.Folder != null)];


                    int i = 0;
                    foreach (var item in children.Where(c => c.Deleted == null && c.Folder != null))
                    {

                        var folder = new DriveFolder { Name = item.Name, IsChecked = false, FolderId = item.Id };
                        if (item.Folder.ChildCount > 0)
                        {
                            // Unwrap makes the stored task complete only when the inner async
                            // listing finishes, not when the lambda reaches its first await.
                            tasks[i++] = Task.Factory.StartNew(async () =>
                            {
                                var folders1 = await GetFoldersList(item.Id);
                                if (folders1.Any())
                                {
                                    folder.Children = new List<DriveFolder>();
                                    folder.Children.AddRange(folders1);
                                    folder.Initialize();
                                }
                            }).Unwrap();
                        }
                        // Folders are added at once in listing order; their Children are filled in
                        // later by the tasks.
                        folders.Add(folder);
                    }
                    // Null slots are filtered out before waiting. WaitAll blocks this thread until
                    // every subtree is filled, so the returned tree is complete. A failed subtree
                    // surfaces as an AggregateException.
                    Task.WaitAll(tasks.Where(t => t != null).ToArray());
                }
                return folders;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Asks the API for a folder with this name, creating it when absent.
        /// </summary>
        public DriveResponse CreateFolder(string name)
        {
            var response = new DriveResponse();
            try
            {
                var oneDriveItem = Task.Run(() =>
                {
                    var driveResponse = OneDriveApi.GetFolderOrCreate(name);

                    while (!driveResponse.IsCompleted)
                    {
                        Application.Current.TryFindResource(new object());
                    }

                    return driveResponse.Result;
                }).Result;

                response.Success = true;
                // Data holds the parent path of the returned folder, not the folder's own path. A
                // null item throws here, and the catch turns it into a failed response.
                response.Data = oneDriveItem.ParentReference.Path;
            }
            catch (Exception exception)
            {
                response.Success = false;
                response.Message = exception.Message;
            }
            return response;
        }

        public DriveResponse MoveFile(string fromPath, string toPath)
        {
            var response = new DriveResponse();
            try
            {
                var result = Task.Run(() =>
                 {
                     var driveResponse = OneDriveApi.Move(fromPath, toPath);

                     while (!driveResponse.IsCompleted)
                     {
                         Application.Current.TryFindResource(new object());
                     }

                     return driveResponse.Result;
                 }).Result;

                // Success mirrors the API's boolean. A false result leaves Message null, the same
                // as a stopped listing elsewhere.
                response.Success = result;
            }
            catch (Exception exception)
            {
                response.Success = false;
                response.Message = exception.Message;
            }
            return response;
        }

        public DriveResponse Delete(string path, bool isTrash)
        {
            var response = new DriveResponse();
            try
            {
                var result = Task.Run(() =>
                {
                    var driveResponse = OneDriveApi.Delete(path);

                    while (!driveResponse.IsCompleted)
                    {
                        Application.Current.TryFindResource(new object());
                    }

                    return driveResponse.Result;
                }).Result;

                // Success is the boolean from the API delete call; isTrash is not passed to it.
                response.Success = result;
            }
            catch (Exception exception)
            {
                response.Success = false;
                response.Message = exception.Message;
            }
            return response;
        }

        /// <summary>
        /// Writes UserName in plain text, TokenExpire as a long date string or "NULL", and both
        /// tokens encrypted with SecurityKey. AskForPermissions reads back only UserName and
        /// RefreshToken.
        /// </summary>
        private void Save(string path)
        {
            var data = new Dictionary<string, string>
            {
                {"UserName", UserName},
                {"TokenExpire", TokenExpire?.ToLongDateString()??"NULL"},
                {"AccessToken", Aes256BitEncryption.GetInstance.EncryptText(AccessToken, SecurityKey)},
                {"RefreshToken", Aes256BitEncryption.GetInstance.EncryptText(RefreshToken, SecurityKey)}
            };

            DriveAuthStore.Save("One Drive", data, path);
        }

        public void ClearAll()
        {
            // After this, GenerateAccessToken does nothing because of its null check, and the
            // DriveResponse methods fail through their catch blocks until a new manager is built.
            OneDriveApi = null;
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            var path = Path.Combine(appData, $@"{AppName}\Credentials");
            // Removes the stored credentials, so the next sign-in with a fresh manager shows the
            // Login dialog.
            DriveAuthStore.Delete("One Drive", path);
            AccessToken = null;
        }
    }
}
