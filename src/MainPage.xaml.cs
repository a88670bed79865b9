/*
 * Main signage page that, when the device has internet access, rebuilds the app directories,
 * fetches configuration and settings, loads the schedule, and connects and registers with the hub.
 * It then starts a five-minute config job and an hourly update job. The same sequence runs at
 * construction and on each change to internet access, and errors are logged rather than rethrown.
 */
using BelleFen.DigitalDispalySignage.Helper;
using BelleFen.DigitalDispalySignage.Jobs;
using Serilog;

namespace BelleFen.DigitalDispalySignage;

public partial class MainPage : ContentPage
{
	/// <summary>
	/// Created at most once per page, in the constructor or on the first online connectivity event.
	/// </summary>
	RunningConfigJobNew job;
	AppUpdateJob updateJob;

	public MainPage()
	{
		Log.Information("Application started...");

		try
		{
			InitializeComponent();
			Connectivity.ConnectivityChanged += OnConnectivityChanged;
			// When offline at startup, all setup is skipped; the handler subscribed above runs it
			// later.
			if (Connectivity.Current.NetworkAccess == NetworkAccess.Internet)
			{
				// Deleting before recreating discards whatever the directories held before the
				// fresh fetch.
				DirectoryHelper.DeleteDirectoriesForApp();
				DirectoryHelper.CreateRequiredDirectoriesforApp();
				FetchConfigHelperNew.FetchNew();
				FetchConfigHelperNew.FetchSettings();
				FetchConfigHelperNew.isPresentScheudleBusiness = null;
				FetchConfigHelperNew.LoadSchedule();
				HubConnectionHelper.Connect();
				FetchConfigHelperNew.RegisterDeviceinHub();
				job = new RunningConfigJobNew(TimeSpan.FromMinutes(5));
				job.Start();

				updateJob = new AppUpdateJob(TimeSpan.FromMinutes(60));
				updateJob.Start();
			}
		}
		catch (Exception ex)
		{
			// An exception partway leaves the later steps undone, including the jobs, until
			// internet access changes again.
			Log.Error(ex, $"Error occured in MainPage Load Method, Exception Message: {ex.Message}");
		}
	}

	private void OnPointerEntered(object sender, PointerEventArgs e)
	{
	}

	private void OnPointerExited(object sender, PointerEventArgs e)
	{
	}

	void OnPointerMoved(object sender, PointerEventArgs e)
	{
	}

	void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
	{
		try
		{
			// Other access levels, such as losing the connection, do nothing, so any running jobs
			// continue.
			if (e.NetworkAccess == NetworkAccess.Internet)
			{
				DirectoryHelper.DeleteDirectoriesForApp();
				DirectoryHelper.CreateRequiredDirectoriesforApp();
				FetchConfigHelperNew.FetchNew();
				FetchConfigHelperNew.FetchSettings();
				FetchConfigHelperNew.isPresentScheudleBusiness = null;
				FetchConfigHelperNew.LoadSchedule();
				HubConnectionHelper.Connect();
				FetchConfigHelperNew.RegisterDeviceinHub();
				// The jobs keep running while offline: start them once, on the first connection.
				if (job == null)
				{
					job = new RunningConfigJobNew(TimeSpan.FromMinutes(5));
					job.Start();

					updateJob = new AppUpdateJob(TimeSpan.FromMinutes(60));
					updateJob.Start();
				}
			}
		}
		catch (Exception ex)
		{
			Log.Error(ex, $"Error occured in MainPage OnConnectivityChanged Method, Exception Message: {ex.Message}");
		}
	}
}
