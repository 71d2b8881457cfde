/*
 * Keeps a SignalR connection to the server's PhotoReviewHub and relays its UpdateReceived and
 * ImageReceived calls to this class's matching events. The proxy and both handlers are set up in
 * the constructor, before Start. Every connection state change is reported through PropertyChanged
 * as ConnectionState. CreateAndStart builds and starts a client in one step.
 */
using Microsoft.AspNet.SignalR.Client;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace Dravoto.SelteNor.Services
{
	public class PhotoReviewHubClient : INotifyPropertyChanged
	{
		private HubConnection Connection;
		private IHubProxy PhotoReviewHubProxy;

		public event UpdateReceived OnUpdateReceived;
		public delegate void UpdateReceived(string id, int status, string newNote, string overlayMetadata, int exportRotate, string formattedNotes, string allNotes);

		public event ImageReceived OnImageReceived;
		public delegate void ImageReceived(string id);

		public PhotoReviewHubClient(string url)
		{
			Connection = new HubConnection(url);
			Connection.StateChanged += change => OnPropertyChanged(nameof(ConnectionState));
			PhotoReviewHubProxy = Connection.CreateHubProxy("PhotoReviewHub");


			PhotoReviewHubProxy.On<string, int, string, string, int, string, string>("UpdateReceived", (id, status, newNote, overlayMetadata, exportRotate, formattedNotes, allNotes) =>
			{
				OnUpdateReceived?.Invoke(id, status, newNote, overlayMetadata, exportRotate, formattedNotes, allNotes);
			});

			PhotoReviewHubProxy.On<string>("ImageReceived", id =>
			{
				OnImageReceived?.Invoke(id);
			});
		}

		/// <summary>
		/// Returns null instead of a task when the URL is empty or Connection.Start throws before
		/// returning. Callers must therefore check the result before awaiting it, as CreateAndStart
		/// does.
		/// </summary>
		public Task Start()
		{
			try
			{
				if (!string.IsNullOrEmpty(Connection.Url))
					return Connection.Start();
			}
			catch (Exception) { }
			return null;
		}

		public void Stop()
		{
			if (!string.IsNullOrEmpty(Connection.Url))
				Connection.Stop();
		}

		/// <summary>
		/// Connecting and Reconnecting count as true; only Disconnected gives false.
		/// </summary>
		public bool IsConnectedOrConnecting => Connection.State != ConnectionState.Disconnected;

		public ConnectionState ConnectionState => Connection.State;

		public static async Task<PhotoReviewHubClient> CreateAndStart(string url)
		{
			var client = new PhotoReviewHubClient(url);
			var startTask = client.Start();
			if (startTask != null)
				await startTask;
			return client;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
