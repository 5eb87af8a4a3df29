/*
 * A static wrapper over the Google Drive v2 API that authorizes one user, caches the credential
 * and DriveService in static fields, and lists, moves, deletes and creates Drive items. Each
 * listing, move, delete and create method first calls InitializeDriveService, which authorizes
 * once per process, refreshes an expired token and rebuilds the shared service. Exceptions from
 * that step or from API calls become a DriveResponse with Success false and the exception message.
 * ListFolders and ListFiles call themselves once per subfolder to walk a tree. Stop sets a shared
 * flag that ListRootFiles and ListFiles check, clear and report through HasStopped.
 */
using WELSANIA.Cloud;
using DuplicateFinder.Helper;
using DuplicateFinder.Model;
using DuplicateFinder.Core;
using Google;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v2;
using Google.Apis.Drive.v2.Data;
using Google.Apis.Http;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using ProgressBar;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;

namespace DuplicateFinder.Core
{
    public class GoogleDriveManager
    {
        #region Init

        /// <summary>
        /// Scopes passed to AuthorizeAsync; the token kept in the file data store was granted for
        /// exactly these.
        /// </summary>
        static string[] Scopes = { DriveService.Scope.DriveFile, DriveService.Scope.Drive, DriveService.Scope.DriveMetadata };
        static string ApplicationName = "Clone Files Checker";
        /// <summary>
        /// Shared by every method; InitializeDriveService replaces it with a new instance on each
        /// call once a credential exists, and GetUserEmail also assigns it as a side effect.
        /// </summary>
        static DriveService driveService = null;
        /// <summary>
        /// Null until the first authorization and again after ClearAll; initializeCredentials does
        /// nothing while it is set.
        /// </summary>
        static UserCredential credential = null;
        /// <summary>
        /// Cancellation flag for the file listings; whichever listing notices it clears it, so one
        /// Stop call cancels one listing.
        /// </summary>
        private static bool _stopped = false;

        /// <summary>
        /// Raised with a null sender and empty args when a listing stops because of this flag.
        /// </summary>
        public static event EventHandler HasStopped;
        public static void Stop()
        {
            _stopped = true;
        }

        /// <summary>
        /// Clears a pending Stop so a request left over from before a listing starts does not
        /// cancel that listing.
        /// </summary>
        public static void ResetEvent()
        {
            _stopped = false;
        }

        #endregion

        #region Google Drive Service

        /// <summary>
        /// Exceptions from authorization or file access are not caught here, so callers turn them
        /// into failed responses. If credential is still null afterwards, driveService keeps
        /// whatever value it already had.
        /// </summary>
        private static void InitializeDriveService()
        {
            initializeCredentials();

            if (credential != null)
            {
                // A refresh is attempted only when the token has expired by the flow's clock; a
                // valid token is used as is.
                if (credential.Token.IsExpired(credential.Flow.Clock))
                {
                    try
                    {
                        // Result blocks the calling thread until the refresh finishes; a true
                        // result means the renewed token is handed to AuthResponse.Update.
                        if (credential.RefreshTokenAsync(CancellationToken.None).Result)
                        {
                            AuthResponse.Update(credential.Token);
                        }
                    }
                    catch (Exception ex)
                    {
                        // An invalid_grant error, found in the message or the inner message, means
                        // the stored refresh token was rejected. ClearAll nulls the credential so
                        // initializeCredentials runs the full authorization again. Any other
                        // refresh error is swallowed and the service is built with the expired
                        // token.
                        if (ex.Message.Contains("invalid_grant") || (ex.InnerException != null && ex.InnerException.Message.Contains("invalid_grant")))
                        {
                            ClearAll();
                            initializeCredentials();
                        }
                    }
                }

                // Create Drive API service.
                driveService = new DriveService(new BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential,
                    ApplicationName = ApplicationName,
                });
            }
        }
        #endregion

        #region Authentiation
        /// <summary>
        /// Shows AuthWin as a modal dialog owned by the application's main window, so it must run
        /// on the WPF UI thread. IsSuccess comes from the dialog result and Data from the window's
        /// token field.
        /// </summary>
        public static MethodResponse AskForPermissions()
        {
            MethodResponse response = new MethodResponse();
            AuthWin wnd = new AuthWin();
            wnd.Owner = System.Windows.Application.Current.MainWindow;

            response.IsSuccess = wnd.ShowDialog().Value;
            response.Data = wnd.token;
            return response;
        }

        /// <summary>
        /// gets credentials from the Oauth consent screen
        /// </summary>
        private static void initializeCredentials()
        {
            // With a credential already held, nothing runs, so the consent flow and the e-mail
            // lookup happen once until ClearAll resets it.
            if (credential == null)
            {
                // The client secrets file is opened by a relative path, so it is looked up in the
                // current working directory; a missing file throws to the caller.
                using (var stream = new FileStream("client_secret.json", FileMode.Open, FileAccess.Read))
                {
                    string credPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                        "Clone Files Checker\\Credentials");
                    credPath = Path.Combine(credPath, "GDrive");
                    // The second FileDataStore argument true makes credPath a full path. Tokens
                    // stored there under the key "user" are reused, so the browser consent appears
                    // only when none are stored. Result blocks until authorization completes.
                    credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                                GoogleClientSecrets.Load(stream).Secrets,
                                Scopes, "user", CancellationToken.None, new FileDataStore(credPath, true)).Result;
                    // GetUserEmail leaves driveService assigned; it is cleared here, and
                    // InitializeDriveService builds the service used afterwards.
                    save(GetUserEmail(credential));
                    driveService = null;
                }
            }
        }

        /// <summary>
        /// Builds a service for the given credential and stores it in the static field, then calls
        /// About.Get synchronously to read the signed-in account's address.
        /// </summary>
        private static string GetUserEmail(UserCredential credential)
        {
            driveService = new DriveService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = credential,
                ApplicationName = ApplicationName,
            });
            var me = driveService.About.Get().Execute();
            return me.User.EmailAddress;
        }

        /// <summary>
        /// Writes the account's e-mail to CFCAuth.txt in the same folder as the token store,
        /// replacing any earlier file. UTF8Encoding(true) only affects GetPreamble, so the bytes
        /// written are plain UTF-8 with no byte-order mark; a null email makes GetBytes throw.
        /// </summary>
        public static void save(string email)
        {
            string filepath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "Clone Files Checker\\Credentials\\GDrive");
            if (!Directory.Exists(filepath))
            {
                // CreateDirectory also creates any missing parent folders along the path.
                Directory.CreateDirectory(filepath);
            }
            filepath = Path.Combine(filepath, "CFCAuth.txt");
            Console.WriteLine("Credential file saved to: " + filepath);

            if (File.Exists(filepath))
            {
                File.Delete(filepath);
            }

            using (FileStream fs = File.Create(filepath))
            {
                byte[] title = new UTF8Encoding(true).GetBytes(email);
                fs.Write(title, 0, title.Length);
            }
        }

        #endregion

        #region List Files
        /// <summary>
        /// Builds the whole folder tree under parent by listing its subfolders and calling itself
        /// once per subfolder. For example, with root containing A and A containing B, the call for
        /// root lists [A], the call for A lists [B], and the call for B returns Success with null
        /// Data, so A.Children becomes [B] and B has none. Each call runs InitializeDriveService
        /// again.
        /// </summary>
        public static DriveResponse ListFolders(string parent = "root")
        {
            DriveResponse response = new DriveResponse();
            var driveFolders = new List<DriveFolder>();

            try
            {
                InitializeDriveService();
            }
            catch (Exception ex)
            {
                // Only this method also records initialization failures in the Windows event log
                // before returning.
                EventLog.WriteEntry("CFC 1", ex.Message);
                response.Message = ex.Message;
                response.Success = false;
                return response;
            }

            if (driveService != null)
            {
                var result = new List<Google.Apis.Drive.v2.Data.File>();
                FilesResource.ListRequest request = driveService.Files.List();

                try
                {
                    do
                    {
                        // The parent id is placed inside quotes in the query. Only non-trashed
                        // folders are matched, and Fields limits each item to id, title, mimeType
                        // and parents.
                        request.Q = string.Format("mimeType = 'application/vnd.google-apps.folder' and '{0}' in parents and trashed=false", parent);
                        request.Spaces = "drive";
                        request.Fields = "items(id,title,mimeType,parents(id,isRoot)),nextPageToken";
                        Google.Apis.Drive.v2.Data.FileList files = request.Execute();
                        result.AddRange(files.Items);
                        // The last page has no NextPageToken, which ends the loop.
                        request.PageToken = files.NextPageToken;
                    } while (!String.IsNullOrEmpty(request.PageToken));
                }
                catch (Exception ex)
                {
                    // Folders from pages read before the failure stay in result. If any exist, the
                    // branch below still marks the response successful with that partial list, and
                    // this message is kept.
                    response.Message = ex.Message;
                    response.Success = false;
                }

                if (result.Count > 0)
                {

                    foreach (var f in result)
                    {
                        var folder = new DriveFolder()
                        {
                            Name = f.Title,
                            IsChecked = false,
                            FolderId = f.Id
                        };
                        // A failed child listing is ignored, and the folder is added without
                        // Children; Initialize is called only when children were attached.
                        DriveResponse drResponce = GoogleDriveManager.ListFolders(folder.FolderId);
                        if (drResponce.Success)
                        {
                            if (drResponce.Data != null)
                            {
                                folder.Children = new List<DriveFolder>();
                                folder.Children.AddRange((List<DriveFolder>)drResponce.Data);
                                folder.Initialize();
                            }
                        }
                        driveFolders.Add(folder);
                    }
                    response.Success = true;
                    response.Data = driveFolders;
                }
                else
                {
                    // No folders and no error gives Success with null Data; no folders after an
                    // error keeps the failure.
                    if (string.IsNullOrEmpty(response.Message))
                    {
                        response.Success = true;
                        response.Data = null;
                    }
                }
            }
            else
            {
                // Reached when initialization threw nothing but left no service.
                response.Success = false;
                response.Message = "Google Drive Authentication failed.";
            }

            return response;
        }

        /// <summary>
        /// Lists the non-folder items directly under root, across all pages, as DriveFile objects
        /// with Path "\\Root" and the API object in Tag. MimeType is not copied here, unlike
        /// ListFiles.
        /// </summary>
        public static DriveResponse ListRootFiles()
        {
            DriveResponse response = new DriveResponse();

            try
            {
                InitializeDriveService();
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
                return response;
            }

            var result = new List<DriveFile>();
            FilesResource.ListRequest request = driveService.Files.List();

            try
            {
                do
                {
                    request.Q = "mimeType != 'application/vnd.google-apps.folder' and 'root' in parents and trashed=false";
                    request.Spaces = "drive";
                    request.Fields = "items(alternateLink,createdDate,fileExtension,fileSize,id,md5Checksum,modifiedDate,title,mimeType,parents,owners,iconLink,thumbnailLink,ownedByMe),nextPageToken";
                    Google.Apis.Drive.v2.Data.FileList files = request.Execute();

                    foreach (var f in files.Items)
                    {
                        var googleFile = new DriveFile()
                        {
                            Id = f.Id,
                            Name = f.Title,
                            Path = "\\Root",
                            Extension = f.FileExtension,
                            Size = f.FileSize,
                            Hash = f.Md5Checksum,
                            FileLink = f.AlternateLink,
                            IconLink = f.IconLink,
                            ThumbnailLink = f.ThumbnailLink,
                            Tag = f,
                            CreatedDate = f.CreatedDate,
                            ModifiedDate = f.ModifiedDate
                        };
                        result.Add(googleFile);
                    }
                    request.PageToken = files.NextPageToken;
                } while (!String.IsNullOrEmpty(request.PageToken));

            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
            }

            // Stop is honoured only after every page has been read; the response fails with null
            // Data, and Message is empty unless a page request failed.
            if (_stopped)
            {
                _stopped = false;
                response.Success = false;
                response.Data = null;
                HasStopped?.Invoke(null, new EventArgs());
                return response;
            }

            // As in ListFolders, a listing that failed partway still returns Success with the
            // items read before the error.
            if (result.Count > 0)
            {
                response.Success = true;
                response.Data = result;
            }
            else
            {
                if (string.IsNullOrEmpty(response.Message))
                {
                    response.Success = true;
                    response.Data = null;
                }
            }
            return response;
        }

        /// <summary>
        /// Returns every non-folder item beneath folderId. It lists the direct children, calls
        /// itself for each child folder, appends the files found there and drops the folder entry,
        /// so Data holds only files, each with Path set to its folder path. fileCount is the
        /// running total shown through prg. isGooglePhoto only chooses the space for this level,
        /// and nested calls always pass false.
        /// </summary>
        public static DriveResponse ListFiles(string folderId, string folderName, bool isGooglePhoto, Progrss prg, int fileCount)
        {
            DriveResponse response = new DriveResponse();

            try
            {
                InitializeDriveService();
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
                return response;
            }

            var result = new List<DriveFile>();
            FilesResource.ListRequest request = driveService.Files.List();

            try
            {
                do
                {
                    // Both files and folders are matched, because folders are needed for the
                    // recursion below; only trashed items are excluded.
                    request.Q = string.Format("'{0}' in parents and trashed=false", folderId);
                    request.Spaces = isGooglePhoto ? "photos" : "drive";
                    request.Fields = "items(alternateLink,createdDate,fileExtension,fileSize,id,md5Checksum,modifiedDate,title,mimeType,parents,owners,iconLink,thumbnailLink,ownedByMe),nextPageToken";
                    Google.Apis.Drive.v2.Data.FileList files = request.Execute();

                    foreach (var f in files.Items)
                    {
                        var googleFile = new DriveFile()
                        {
                            Id = f.Id,
                            Name = f.Title,
                            Path = folderName,
                            Extension = f.FileExtension,
                            Size = f.FileSize,
                            Hash = f.Md5Checksum,
                            MimeType = f.MimeType,
                            FileLink = f.AlternateLink,
                            IconLink = f.IconLink,
                            ThumbnailLink = f.ThumbnailLink,
                            Tag = f,
                            CreatedDate = f.CreatedDate,
                            ModifiedDate = f.ModifiedDate
                        };
                        result.Add(googleFile);
                    }
                    request.PageToken = files.NextPageToken;
                } while (!String.IsNullOrEmpty(request.PageToken));

            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
            }

            if (_stopped)
            {
                _stopped = false;
                response.Success = false;
                response.Data = null;
                HasStopped?.Invoke(null, new EventArgs());
                return response;
            }

            if (result.Count > 0)
            {
                // This level's own files join the running total before its subfolders are listed.
                fileCount = fileCount + result.Count(v => v.MimeType != "application/vnd.google-apps.folder");
                // ToList takes a snapshot because result is added to and removed from inside the
                // loop, which would throw InvalidOperationException if the loop ran over result
                // itself. Worked count: a caller passing 0 for a folder with 3 files and a
                // subfolder S holding 2 files shows 3 while entering S, and the total afterwards
                // is 3 + 2 = 5.
                foreach (var file in (from v in result
                                      where v.MimeType == "application/vnd.google-apps.folder"
                                      select v).ToList<DriveFile>())
                {
                    // Stop is checked before each subfolder so a deep tree can be abandoned
                    // between folders. A Stop seen inside a nested call has already cleared the
                    // flag and raised HasStopped there, and comes back failed with no Message, so
                    // this level stops too.
                    if (_stopped)
                    {
                        _stopped = false;
                        response.Success = false;
                        response.Data = null;
                        HasStopped?.Invoke(null, new EventArgs());
                        return response;
                    }

                    // For example, folderName "\\Photos" and subfolder "Trips" give
                    // "\\Photos\\Trips", and that becomes the Path of every file found below it.
                    file.Path = folderName + "\\" + file.Name;
                    prg.SetProgressProcessCount(fileCount.ToString(), file.Name);
                    // fileCount is passed by value, so the nested call's additions come back only
                    // through the count of its returned files.
                    var res = ListFiles(file.Id, file.Path, false, prg, fileCount);
                    if (!res.Success && res.Message == null)
                    {
                        return res;
                    }
                    // A subfolder whose listing failed with a message is skipped, and the walk
                    // goes on with the next one.
                    if (res.Success)
                    {
                        if (res.Data != null)
                        {
                            result.AddRange((List<DriveFile>)res.Data);
                            // Only the subfolder's files are added to the running total.
                            fileCount = fileCount + ((List<DriveFile>)res.Data).Count;
                        }
                    }
                    // Removes the folder's own entry so that only files remain in the returned
                    // list.
                    result.Remove(result.FirstOrDefault(v => v.Id == file.Id));
                }

                response.Success = true;
                response.Data = result;
            }
            else
            {
                if (string.IsNullOrEmpty(response.Message))
                {
                    response.Success = true;
                    response.Data = null;
                }
            }
            return response;
        }

        /// <summary>
        /// Lists every non-folder item in the photos space regardless of parent and returns the raw
        /// API objects, not DriveFile. The stop flag is not checked. With nothing found and no
        /// error, neither Success nor Data is assigned, so both keep DriveResponse's defaults.
        /// </summary>
        public static DriveResponse ListPhotos()
        {
            DriveResponse response = new DriveResponse();

            try
            {
                InitializeDriveService();
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
                return response;
            }

            var result = new List<Google.Apis.Drive.v2.Data.File>();
            FilesResource.ListRequest request = driveService.Files.List();

            try
            {
                do
                {
                    request.Q = "mimeType != 'application/vnd.google-apps.folder' and trashed=false";
                    request.Spaces = "photos";
                    request.Fields = "items(alternateLink,createdDate,fileExtension,fileSize,id,md5Checksum,modifiedDate,title,mimeType),nextPageToken";
                    Google.Apis.Drive.v2.Data.FileList files = request.Execute();
                    result.AddRange(files.Items);
                    request.PageToken = files.NextPageToken;
                } while (!String.IsNullOrEmpty(request.PageToken));

            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;

            }

            if (result.Count > 0)
            {
                response.Success = true;
                response.Data = result;
            }

            return response;
        }

        #endregion

        #region Reset Credientials

        /// <summary>
        /// Drops the cached service and credential and calls AuthResponse.Delete, so the next
        /// InitializeDriveService authorizes from the start.
        /// </summary>
        public static void ClearAll()
        {
            driveService = null;
            AuthResponse.Delete();
            credential = null;
        }

        /// <summary>
        /// Patches the file with body as metadata, adds newParent and removes oldParents, a
        /// comma-separated list whose trailing comma is trimmed; for example "a,b," becomes "a,b".
        /// A blank oldParents only adds a parent. A null oldParents throws inside the try and
        /// becomes a failed response.
        /// </summary>
        public static DriveResponse MoveFile(Google.Apis.Drive.v2.Data.File body, string oldParents, string newParent)
        {
            DriveResponse response = new DriveResponse();
            Google.Apis.Drive.v2.Data.File moved = null;

            try
            {
                InitializeDriveService();
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
                return response;
            }

            try
            {
                FilesResource.PatchRequest request = driveService.Files.Patch(body, body.Id);
                request.AddParents = newParent;
                if (oldParents.Trim() != string.Empty)
                    request.RemoveParents = oldParents.TrimEnd(',');

                moved = request.Execute();
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
            }

            // Success is set only when the API returned the updated file.
            if (moved != null)
            {
                response.Data = moved;
                response.Success = true;
            }

            return response;
        }

        /// <summary>
        /// With isTrashChecked true the file goes to the trash and can be restored; with false it
        /// is deleted permanently. Success is set only after Execute returns without throwing.
        /// </summary>
        public static DriveResponse DeleteFile(Google.Apis.Drive.v2.Data.File file, bool isTrashChecked)
        {
            DriveResponse response = new DriveResponse();

            try
            {
                InitializeDriveService();
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
                return response;
            }

            try
            {
                if (!isTrashChecked)
                {
                    driveService.Files.Delete(file.Id).Execute();
                }
                else
                {
                    driveService.Files.Trash(file.Id).Execute();
                }
                response.Success = true;
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
            }
            return response;
        }
        #endregion

        #region Create Folder 
        /// <summary>
        /// Creates a folder with the given name inside the application's data folder at the root,
        /// which CheckAndCreateParentFolder finds or creates first. Data is the created folder as
        /// returned by the API.
        /// </summary>
        public static DriveResponse CreateFolderAtRoot(string name)
        {
            DriveResponse response = new DriveResponse();
            Google.Apis.Drive.v2.Data.File result = null;

            try
            {
                InitializeDriveService();
            }
            catch (Exception ex)
            {
                response.Message = ex.Message;
                response.Success = false;
                return response;
            }
            Google.Apis.Drive.v2.Data.File file = CheckAndCreateParentFolder();

            if (file != null)
            {
                Google.Apis.Drive.v2.Data.File folder = new Google.Apis.Drive.v2.Data.File();
                folder.Title = name;
                folder.Description = "Created by Clone File Checker";
                folder.MimeType = "application/vnd.google-apps.folder";

                // The parent is attached only when the data folder has an id; otherwise no parent
                // is sent and the API places the new folder in the user's root.
                if (!string.IsNullOrEmpty(file.Id))
                {
                    folder.Parents = new List<ParentReference>
                    {
                        new ParentReference
                        {
                            Id = file.Id
                        }
                    };
                }
                try
                {
                    result = driveService.Files.Insert(folder).Execute();
                }
                catch (Exception exc)
                {
                    response.Message = exc.Message;
                    response.Success = false;
                }

                if (result != null)
                {
                    response.Data = result;
                    response.Success = true;
                }
            }
            else
            {
                response.Message = "CloneFileChecker Data folder cannot be created";
                response.Success = false;
            }
            return response;
        }

        /// <summary>
        /// Needs driveService already built, so it runs only after InitializeDriveService. It
        /// searches the root for a non-trashed folder with the fixed data folder title and creates
        /// one when none is found. A failed search is swallowed and falls through to creation, and
        /// null is returned only when the insert itself throws.
        /// </summary>
        private static Google.Apis.Drive.v2.Data.File CheckAndCreateParentFolder()
        {
            var result = new List<Google.Apis.Drive.v2.Data.File>();
            FilesResource.ListRequest request = driveService.Files.List();

            try
            {
                do
                {
                    request.Q = "title= 'CloneFileChecker Data' and mimeType = 'application/vnd.google-apps.folder' and 'root' in parents and trashed=false";
                    request.Spaces = "drive";
                    request.Fields = "items(id),nextPageToken";
                    Google.Apis.Drive.v2.Data.FileList files = request.Execute();
                    result.AddRange(files.Items);
                    request.PageToken = files.NextPageToken;
                } while (!String.IsNullOrEmpty(request.PageToken));

            }
            catch (Exception)
            { }

            if (result.Count > 0)
            {
                // With several matching folders, the first one returned is used; only its Id is
                // filled, because Fields asks for nothing else.
                return result.FirstOrDefault();
            }
            else
            {
                Google.Apis.Drive.v2.Data.File folder = new Google.Apis.Drive.v2.Data.File();
                folder.Title = "CloneFileChecker Data";
                folder.Description = "Created by Clone File Checker";
                folder.MimeType = "application/vnd.google-apps.folder";

                try
                {
                    return driveService.Files.Insert(folder).Execute();
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }
        #endregion
    }
}
