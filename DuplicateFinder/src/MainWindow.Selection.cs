/*
 * Implements the Select menu's "keep one per group" commands over the duplicate list lvFiles, plus
 * a command that clears every check mark. Each selection command disables the list, then a
 * BackgroundWorker walks lvFiles.Items once in display order, where a group header row (IsGroup)
 * comes before the file rows of its group. File rows are checked unless the header or the row
 * itself has ActionDone set. The row holding the group's extreme size, bit rate, creation date or
 * write date is then unchecked again when the next group begins or the last row is reached. The
 * completion handler refreshes and re-enables the list, or on error hides progress, calls
 * SetFormActive and shows the message, and the selection commands differ only in the compared
 * value and the direction of the comparison.
 */
using DuplicateFinder.Core;
using Newtonsoft.Json;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Animation;
using DuplicateFinder;
using StringComparison = System.StringComparison;
using Forms = System.Windows.Forms;
using Win = System.Windows;
using Ionic.Zip;
using System.Xml.Serialization;
using System.Security.Cryptography;
using System.Diagnostics.PerformanceData;
using System.Security.Principal;
using Path = System.IO.Path;
using System.Runtime.Remoting;
using iTunesLib;
using System.Management;
using System.ServiceProcess;
using System.Windows.Forms.VisualStyles;

namespace DuplicateFinder {
	/// <summary>
	/// Interaction logic for MainWindow.xaml
	/// </summary>
	public partial class MainWindow : Window {



		#region Select menu


		/// <summary>
		/// Keeps the smallest file of each group unchecked and checks the rest. Worked example,
		/// group 1 sizes 300, 100, 100 and group 2 sizes 50, 80: the running minimum becomes 300,
		/// then 100, then 100 again. At the first group-2 row, the first group-1 row with size 100
		/// (the second row) is unchecked and the minimum restarts at 50. The 80 does not replace
		/// it, and at the last row the 50 row is unchecked, leaving the 300, the second 100 and the
		/// 80 rows checked.
		/// </summary>
		private void SelectAllExceptMostSmallestSize() {

			// The list stays disabled until the completion handler runs, so check marks cannot be
			// changed by the user while the worker is walking the rows.
			lvFiles.IsEnabled = false;

			// Both locals are captured by the DoWork lambda and carry the current group's keeper
			// between iterations; long.MaxValue is the sentinel, so the first file row always
			// passes the <= test and becomes the keeper.
			DuplicateFilesList OriginalItem = null;
			long originalSize = long.MaxValue;
			try {
				using (BackgroundWorker worker = new BackgroundWorker()) {
					// Runs on the worker thread; an exception thrown here surfaces in
					// RunWorkerCompleted as c.Error, not in the catch below.
					worker.DoWork += (s, d) => {
						ShowProgress();

						int row = 0;
						bool groupActionDone = false;
						// row counts header rows and file rows alike, so comparing it with
						// Items.Count detects the final row of the list.
						foreach (DuplicateFilesList item in lvFiles.Items) {
							row++;

							// A header row only records whether its group has ActionDone, which
							// then applies to every file row until the next header.
							if (item.IsGroup) {
								groupActionDone = item.ActionDone;
								continue;
							}

							// Rows of groups already handled, or rows already acted on, keep their
							// current check state; the keeper is still unchecked later regardless
							// of this test.
							if (!groupActionDone && !item.ActionDone)
								item.Checked = true;

							// A change of GrpNumber means the previous group is complete: its
							// first row whose size equals the stored minimum is unchecked, and
							// tracking restarts with this row. Otherwise <= lets a later row with
							// an equal size replace OriginalItem, but only its GrpNumber is used,
							// so among ties the first row in list order is the one unchecked.
							if (OriginalItem != null && OriginalItem.GrpNumber != item.GrpNumber) {

								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
								j.SizeLong == originalSize).FirstOrDefault().Checked = false;

								OriginalItem = item;
								originalSize = item.SizeLong;
							} else if (item.SizeLong <= originalSize) {
								originalSize = item.SizeLong;
								OriginalItem = item;
							}

							// The last group has no following row to trigger the uncheck above, so
							// it is done here on the final row; the sentinel test skips it when no
							// file row was ever seen.
							if (row == lvFiles.Items.Count && originalSize != long.MaxValue) {
								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
												j.SizeLong == originalSize).FirstOrDefault().Checked = false;
							}
						}

						HideProgress();
					};

					// On error it returns before the refresh, and SetFormActive runs instead of
					// setting lvFiles.IsEnabled.
					worker.RunWorkerCompleted += (s, c) => {
						if (c.Error != null) {
							HideProgress();
							SetFormActive();
							CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}

						// Refresh makes the list view re-read every row, so the Checked values
						// changed in DoWork appear.
						lvFiles.Items.Refresh();
						lvFiles.IsEnabled = true;
					};

					// Returns immediately; results arrive only through the two handlers above.
					worker.RunWorkerAsync();
				}


			} catch (Exception ex) {
				// Reached only for failures while creating or starting the worker, not for
				// failures inside DoWork.
				HideProgress();
				SetFormActive();
				CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Same walk as SelectAllExceptMostSmallestSize, but keeps the largest file of each group:
		/// the sentinel is long.MinValue and &gt;= lets a row replace the keeper. For sizes 10, 40,
		/// 40 the keeper value ends at 40, and the second row, the first one holding 40, is
		/// unchecked.
		/// </summary>
		private void SelectAllExceptMostLargestSize() {

			lvFiles.IsEnabled = false;

			DuplicateFilesList OriginalItem = null;
			// long.MinValue guarantees that the first file row wins the >= test.
			long originalSize = long.MinValue;
			try {
				using (BackgroundWorker worker = new BackgroundWorker()) {
					worker.DoWork += (s, d) => {
						ShowProgress();

						int row = 0;

						bool groupActionDone = false;
						foreach (DuplicateFilesList item in lvFiles.Items) {
							row++;

							if (item.IsGroup) {
								groupActionDone = item.ActionDone;
								continue;
							}

							if (!groupActionDone && !item.ActionDone)
								item.Checked = true;

							if (OriginalItem != null && OriginalItem.GrpNumber != item.GrpNumber) {

								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
								j.SizeLong == originalSize).FirstOrDefault().Checked = false;

								OriginalItem = item;
								originalSize = item.SizeLong;
							} else if (item.SizeLong >= originalSize) {
								originalSize = item.SizeLong;
								OriginalItem = item;
							}

							// Unchecks the last group's largest row when the final list row is
							// reached.
							if (row == lvFiles.Items.Count && originalSize != long.MinValue) {
								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
												j.SizeLong == originalSize).FirstOrDefault().Checked = false;
							}
						}

						HideProgress();
					};

					worker.RunWorkerCompleted += (s, c) => {
						if (c.Error != null) {
							HideProgress();
							SetFormActive();
							CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}

						lvFiles.Items.Refresh();
						lvFiles.IsEnabled = true;
					};

					worker.RunWorkerAsync();
				}

			} catch (Exception ex) {
				HideProgress();
				SetFormActive();
				CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Keeps the row with the lowest Tags.BitRateVal in each group unchecked; the value is an
		/// int, so int.MaxValue serves as the starting sentinel. For bit rates 320, 128, 192 the
		/// keeper goes 320, then 128, and 192 does not replace it, so the 128 row stays unchecked.
		/// </summary>
		private void SelectAllExceptMostSmallestBitRate() {

			lvFiles.IsEnabled = false;

			DuplicateFilesList OriginalItem = null;
			int originalBitRate = int.MaxValue;
			try {
				using (BackgroundWorker worker = new BackgroundWorker()) {
					worker.DoWork += (s, d) => {
						ShowProgress();

						int row = 0;
						bool groupActionDone = false;

						foreach (DuplicateFilesList item in lvFiles.Items) {
							row++;

							if (item.IsGroup) {
								groupActionDone = item.ActionDone;
								continue;
							}

							if (!groupActionDone && !item.ActionDone)
								item.Checked = true;

							if (OriginalItem != null && OriginalItem.GrpNumber != item.GrpNumber) {

								// The row to uncheck is found by bit rate, so when several rows
								// share the lowest rate, the first of them in the group is the one
								// unchecked.
								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
								j.Tags.BitRateVal == originalBitRate).FirstOrDefault().Checked = false;

								OriginalItem = item;
								originalBitRate = item.Tags.BitRateVal;
							} else if (item.Tags.BitRateVal <= originalBitRate) {
								originalBitRate = item.Tags.BitRateVal;
								OriginalItem = item;
							}

							if (row == lvFiles.Items.Count && originalBitRate != int.MaxValue) {
								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
																								j.Tags.BitRateVal == originalBitRate).FirstOrDefault().Checked = false;
							}
						}

						HideProgress();
					};

					worker.RunWorkerCompleted += (s, c) => {
						if (c.Error != null) {
							HideProgress();
							SetFormActive();
							CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}

						lvFiles.Items.Refresh();
						lvFiles.IsEnabled = true;
					};

					worker.RunWorkerAsync();
				}

			} catch (Exception ex) {
				HideProgress();
				SetFormActive();
				CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Keeps the row with the highest Tags.BitRateVal in each group unchecked, starting from
		/// int.MinValue and replacing the keeper on &gt;=.
		/// </summary>
		private void SelectAllExceptMostHighestBitRate() {

			lvFiles.IsEnabled = false;

			DuplicateFilesList OriginalItem = null;
			int originalBitRate = int.MinValue;
			try {
				using (BackgroundWorker worker = new BackgroundWorker()) {
					worker.DoWork += (s, d) => {
						ShowProgress();

						int row = 0;

						bool groupActionDone = false;
						foreach (DuplicateFilesList item in lvFiles.Items) {
							row++;

							if (item.IsGroup) {
								groupActionDone = item.ActionDone;
								continue;
							}

							if (!groupActionDone && !item.ActionDone)
								item.Checked = true;

							if (OriginalItem != null && OriginalItem.GrpNumber != item.GrpNumber) {

								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
								j.Tags.BitRateVal == originalBitRate).FirstOrDefault().Checked = false;

								OriginalItem = item;
								originalBitRate = item.Tags.BitRateVal;
							} else if (item.Tags.BitRateVal >= originalBitRate) {
								originalBitRate = item.Tags.BitRateVal;
								OriginalItem = item;
							}

							// Final-row handling for the last group, skipped if the sentinel was
							// never replaced.
							if (row == lvFiles.Items.Count && originalBitRate != int.MinValue) {
								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
																								j.Tags.BitRateVal == originalBitRate).FirstOrDefault().Checked = false;
							}
						}

						HideProgress();
					};

					worker.RunWorkerCompleted += (s, c) => {
						if (c.Error != null) {
							HideProgress();
							SetFormActive();
							CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}

						lvFiles.Items.Refresh();
						lvFiles.IsEnabled = true;
					};

					worker.RunWorkerAsync();
				}
			} catch (Exception ex) {
				HideProgress();
				SetFormActive();
				CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Clears Checked on every row, group headers included, without touching ActionDone; an
		/// empty list does nothing and starts no worker.
		/// </summary>
		private void UnSelectAll() {

			if (lvFiles.Items.Count > 0) {
				try {
					using (BackgroundWorker worker = new BackgroundWorker()) {

						worker.DoWork += (s, d) => {
							// Unlike the selection commands, lvFiles is not disabled here, so the
							// completion handler only refreshes.
							ShowProgress();

							foreach (DuplicateFilesList item in lvFiles.Items)
								item.Checked = false;

							HideProgress();
						};

						worker.RunWorkerCompleted += (s, c) => {
							if (c.Error != null) {
								HideProgress();
								SetFormActive();
								CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
								return;
							}
							lvFiles.Items.Refresh();

						};

						worker.RunWorkerAsync();
					}

				} catch (Exception ex) {
					HideProgress();
					SetFormActive();
					CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
				}
			}

		}

		/// <summary>
		/// Keeps the row with the greatest CreationDate value in each group unchecked; with values
		/// 5, 9, 7 the keeper becomes 9, and that row alone is left unchecked.
		/// </summary>
		private void SelectAllExceptMostRecentCreated() {
			lvFiles.IsEnabled = false;

			DuplicateFilesList OriginalItem = null;
			// long.MinValue lets the first file row of the list become the keeper.
			long originalDate = long.MinValue;
			try {
				using (BackgroundWorker worker = new BackgroundWorker()) {
					worker.DoWork += (s, d) => {
						ShowProgress();

						int row = 0;

						bool groupActionDone = false;
						foreach (DuplicateFilesList item in lvFiles.Items) {
							row++;

							if (item.IsGroup) {
								groupActionDone = item.ActionDone;
								continue;
							}

							if (!groupActionDone && !item.ActionDone)
								item.Checked = true;

							if (OriginalItem != null && OriginalItem.GrpNumber != item.GrpNumber) {

								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
								j.CreationDate == originalDate).FirstOrDefault().Checked = false;

								OriginalItem = item;
								originalDate = item.CreationDate;
							} else if (item.CreationDate >= originalDate) {
								originalDate = item.CreationDate;
								OriginalItem = item;
							}

							if (row == lvFiles.Items.Count && originalDate != long.MinValue) {
								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
															j.CreationDate == originalDate).FirstOrDefault().Checked = false;
							}
						}
						HideProgress();
					};
					worker.RunWorkerCompleted += (s, c) => {
						if (c.Error != null) {
							HideProgress();
							SetFormActive();
							CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}
						lvFiles.Items.Refresh();
						lvFiles.IsEnabled = true;
					};
					worker.RunWorkerAsync();
				}


			} catch (Exception ex) {
				HideProgress();
				SetFormActive();
				CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Keeps the row with the smallest CreationDate value in each group unchecked, starting
		/// from long.MaxValue and replacing the keeper on &lt;=; ties resolve to the first row in
		/// list order that holds that value.
		/// </summary>
		private void SelectAllExceptMostOldestCreated() {
			lvFiles.IsEnabled = false;

			DuplicateFilesList OriginalItem = null;
			long originalDate = long.MaxValue;
			try {
				using (BackgroundWorker worker = new BackgroundWorker()) {
					worker.DoWork += (s, d) => {
						ShowProgress();

						int row = 0;

						bool groupActionDone = false;
						foreach (DuplicateFilesList item in lvFiles.Items) {
							row++;

							if (item.IsGroup) {
								groupActionDone = item.ActionDone;
								continue;
							}

							if (!groupActionDone && !item.ActionDone)
								item.Checked = true;

							if (OriginalItem != null && OriginalItem.GrpNumber != item.GrpNumber) {

								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
								j.CreationDate == originalDate).FirstOrDefault().Checked = false;

								OriginalItem = item;
								originalDate = item.CreationDate;
							} else if (item.CreationDate <= originalDate) {
								originalDate = item.CreationDate;
								OriginalItem = item;
							}

							if (row == lvFiles.Items.Count && originalDate != long.MaxValue) {
								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
															j.CreationDate == originalDate).FirstOrDefault().Checked = false;
							}
						}
						HideProgress();
					};
					worker.RunWorkerCompleted += (s, c) => {
						if (c.Error != null) {
							HideProgress();
							SetFormActive();
							CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}
						lvFiles.Items.Refresh();
						lvFiles.IsEnabled = true;
					};
					worker.RunWorkerAsync();
				}

			} catch (Exception ex) {
				HideProgress();
				SetFormActive();
				CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}

		/// <summary>
		/// Keeps the row with the greatest LastWriteDate value per group unchecked, using the same
		/// starting sentinel and &gt;= rule as SelectAllExceptMostRecentCreated.
		/// </summary>
		private void SelectAllExceptMostRecentModified() {
			lvFiles.IsEnabled = false;

			DuplicateFilesList OriginalItem = null;
			long originalDate = long.MinValue;
			try {
				using (BackgroundWorker worker = new BackgroundWorker()) {
					worker.DoWork += (s, d) => {
						ShowProgress();

						int row = 0;

						bool groupActionDone = false;
						foreach (DuplicateFilesList item in lvFiles.Items) {
							row++;

							if (item.IsGroup) {
								groupActionDone = item.ActionDone;
								continue;
							}

							if (!groupActionDone && !item.ActionDone)
								item.Checked = true;

							if (OriginalItem != null && OriginalItem.GrpNumber != item.GrpNumber) {

								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
								j.LastWriteDate == originalDate).FirstOrDefault().Checked = false;

								OriginalItem = item;
								originalDate = item.LastWriteDate;
							} else if (item.LastWriteDate >= originalDate) {
								originalDate = item.LastWriteDate;
								OriginalItem = item;
							}

							if (row == lvFiles.Items.Count && originalDate != long.MinValue) {
								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
															j.LastWriteDate == originalDate).FirstOrDefault().Checked = false;
							}
						}
						HideProgress();
					};
					worker.RunWorkerCompleted += (s, c) => {
						if (c.Error != null) {
							HideProgress();
							SetFormActive();
							CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}
						lvFiles.Items.Refresh();
						lvFiles.IsEnabled = true;
					};
					worker.RunWorkerAsync();
				}


			} catch (Exception ex) {
				HideProgress();
				SetFormActive();
				CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}
		/// <summary>
		/// Keeps the row with the smallest LastWriteDate value per group unchecked; it tests with
		/// &lt;= from long.MaxValue, so for 7, 3, 3 the first 3 row stays unchecked.
		/// </summary>
		private void SelectAllExceptLeastRecentModified() {
			lvFiles.IsEnabled = false;

			DuplicateFilesList OriginalItem = null;
			long originalDate = long.MaxValue;
			try {
				using (BackgroundWorker worker = new BackgroundWorker()) {
					worker.DoWork += (s, d) => {
						ShowProgress();

						int row = 0;

						bool groupActionDone = false;
						foreach (DuplicateFilesList item in lvFiles.Items) {
							row++;

							if (item.IsGroup) {
								groupActionDone = item.ActionDone;
								continue;
							}

							if (!groupActionDone && !item.ActionDone)
								item.Checked = true;

							if (OriginalItem != null && OriginalItem.GrpNumber != item.GrpNumber) {

								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
								j.LastWriteDate == originalDate).FirstOrDefault().Checked = false;

								OriginalItem = item;
								originalDate = item.LastWriteDate;
							} else if (item.LastWriteDate <= originalDate) {
								originalDate = item.LastWriteDate;
								OriginalItem = item;
							}

							// As in the other commands, the final row closes the last group, and
							// the sentinel test keeps a list with no file rows from reaching the
							// lookup.
							if (row == lvFiles.Items.Count && originalDate != long.MaxValue) {
								lvFiles.Items.Cast<DuplicateFilesList>().Where(j => j.GrpNumber == OriginalItem.GrpNumber && !j.IsGroup &&
															j.LastWriteDate == originalDate).FirstOrDefault().Checked = false;
							}

						}
						HideProgress();
					};
					worker.RunWorkerCompleted += (s, c) => {
						if (c.Error != null) {
							HideProgress();
							SetFormActive();
							CustomMessageBox.Show(c.Error.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
							return;
						}
						// Re-reads the rows and gives the list back to the user only after the
						// worker has finished without error.
						lvFiles.Items.Refresh();
						lvFiles.IsEnabled = true;
					};
					worker.RunWorkerAsync();
				}
			} catch (Exception ex) {
				HideProgress();
				SetFormActive();
				CustomMessageBox.Show(ex.Message, "Clone Files Checker", MessageBoxButton.OK, MessageBoxImage.Error);
			}
		}











		#endregion 








	}
}
