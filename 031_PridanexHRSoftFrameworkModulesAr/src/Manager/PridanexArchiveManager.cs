/*
 * Turns workflow runs into archive entries and reads them back. Solder and desolder graphs arrive
 * as events and are gathered in one pending WorkflowArchiveData. A data-save event adds the active
 * profile, serializes the whole object and inserts it through the repository. The read methods
 * load entries, add user names from the user list and rebuild each Profile from the stored
 * serialized data. Graph events must come before the save event to be part of that entry.
 */
namespace Pridanex.HRSoft.Framework.Modules.Archive.BL.Manager
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading.Tasks;

	using Common.Common.Events;
	using Common.Entities;
	using Common.Interfaces.DataAccess;
	using Common.Interfaces.Entities;
	using Common.Interfaces.Manager;
	using Common.Interfaces.Others;
	using Common.Interfaces.Services;
	using Framework.UI.Utils.Enums;
	using Common.Utils;

	using UI;

	internal class PridanexArchiveManager : IPridanexArchiveManager, IEventHandler<ArchiveSaveGraphEvent>, IEventHandler<ArchiveDataSaveEvent>
	{
		private readonly IPridanexArchiveRepository _archiveRepository;
		private readonly IEventAggregator _eventAggregator;
		private readonly IPridanexProfileManager _profileManager;
		private readonly IPridanexUserManager _userManager;

		/// <summary>
		/// Collects graphs between save events and is replaced by a fresh instance after each
		/// ArchiveDataSaveEvent.
		/// </summary>
		private WorkflowArchiveData _archiveData;

        public PridanexArchiveManager(IPridanexDatabaseManager databaseManager, IPridanexUserManager userManager, IEventAggregator eventAggregator, IPridanexProfileManager profileManager)
		{
			_userManager = userManager;
			_eventAggregator = eventAggregator;
			_profileManager = profileManager;
			_eventAggregator.Subscribe(this);

		    _archiveRepository = databaseManager.UnitOfWork.ArchiveRepository;

			_archiveData = new WorkflowArchiveData();
		}

		#region IPridanexArchiveManager

		public async Task<IEnumerable<IPridanexArchiveEntity>> GetAllArchivesAsync()
		{
		    var allEntries = await _archiveRepository.GetAllArchivesAsync().ConfigureAwait(false);
		    var userList = await _userManager.GetAllUsersAsync().ConfigureAwait(false);

		    return GetPreparedDbResult(allEntries, userList);
		}

		public async Task<IEnumerable<IPridanexArchiveEntity>> GetArchiveByTimeSpanAsync(DateTime @from, DateTime to)
		{
			// Moves the end bound to 23:59 of the given day, so a 'to' value at midnight still
			// includes that day's entries.
			var timeSpanEntries = await _archiveRepository.GetArchiveByTimeSpanAsync(from, to.AddHours(23).AddMinutes(59)).ConfigureAwait(false);
			var userList = await _userManager.GetAllUsersAsync().ConfigureAwait(false);
			return GetPreparedDbResult(timeSpanEntries, userList);
		}

		public Task<int> GetCountAsync(DateTime @from, DateTime to)
		{
			return _archiveRepository.GetArchiveCountAsync(from, to);
		}

		/// <summary>
		/// The reset after the try block runs on success, on a caught exception and when no user is
		/// active. In every case the collected graphs are dropped, so the next save starts empty.
		/// </summary>
		public async void HandleEvent(ArchiveDataSaveEvent @event)
		{
			try
			{
			if (_userManager.ActiveUser != null)
            {
				// The profile is stored inside the archive data, so it becomes part of the
				// serialized string saved in SerializedProfile.
				_archiveData.ProfileToSerialize = _profileManager.ActiveProfile;

			    await InsertAsync(_profileManager.ActiveProfile, _userManager.ActiveUser.ID, _archiveData.Serialize()).ConfigureAwait(false);
			}
			}
			catch (Exception ex)
			{
				System.Diagnostics.Trace.TraceError(ex.ToString());
			}

			_archiveData = null;
			_archiveData = new WorkflowArchiveData();
		}

		/// <summary>
		/// Stores the solder or desolder graph of the event in the current archive data.
		/// </summary>
		/// <param name="event"></param>
		public void HandleEvent(ArchiveSaveGraphEvent @event)
		{
			if (_archiveData != null)
			{
				// Both graph types are checked one by one; any other GraphType leaves the archive
				// data unchanged.
				if (@event.GraphType == TemperatureGraphSelection.DesolderGraph)
				{
					_archiveData.ActualDesolderGraphs = @event.Graph;
				}
				if (@event.GraphType == TemperatureGraphSelection.SolderGraph)
				{
					_archiveData.ActualSolderGraphs = @event.Graph;
				}
			}
		}

        public async Task InsertAsync(IPridanexProfileEntity profile, Guid userId, string serializedObject)
		{
			// SerializedProfile gets the serialized WorkflowArchiveData, which GetPreparedDbResult
			// later deserializes. Each call creates a new SerializedProfileID, and CreationDate
			// uses local time.
			var entity = new PridanexArchiveEntity()
			{
                ProfileName = profile.ProfileName,
                Profile = profile,
				Remark = "true",
                SerializedDocument = null,
                SerializedProfile = serializedObject,
				SerializedProfileID = Guid.NewGuid(),
				TrackingID = "1337",
				UserID = userId,
				BoardName = profile.BoardName,
				ComponentName = profile.ComponentName,
				CreationDate = DateTime.Now
			};

            await _archiveRepository.InsertAsync(entity).ConfigureAwait(false);

            // Each insert is followed by its own SaveAsync call, as RemoveAsync does for removals.
            await _archiveRepository.SaveAsync().ConfigureAwait(false);
		}

		public async Task RemoveAsync(Guid id)
		{
		    await _archiveRepository.RemoveAsync(id).ConfigureAwait(false);
		    await _archiveRepository.SaveAsync().ConfigureAwait(false);
		}

		/// <summary>
		/// Changes the given entries in place and returns the same sequence. Entries with no
		/// matching user, or with a null userList, keep their current UserName.
		/// </summary>
		private IEnumerable<IPridanexArchiveEntity> GetPreparedDbResult(IEnumerable<IPridanexArchiveEntity> allEntries, IReadOnlyList<IPridanexUserEntity> userList)
		{
			foreach (var item in allEntries)
			{
				if (item.UserID != null)
				{
					var resultUser = userList?.FirstOrDefault(x => x.ID == item.UserID);
					if (resultUser != null)
					{
						item.UserName = resultUser.UserName;
					}
				}

				var serializedProfile = item.SerializedProfile; //get a storage
				var deserializedFile = SerializationHelper.Deserialize<WorkflowArchiveData>(serializedProfile); //reverse serializing
				// The profile is taken from the deserialized archive data, not from a separate
				// stored column.
				item.Profile = deserializedFile.ProfileToSerialize;
				item.SerializedProfile = serializedProfile; //overwrite back with initial storage
			}

			return allEntries;
		}

        #endregion
	}
}
