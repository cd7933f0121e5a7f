/*
 * Polls the device network for diagnostic log entries every three seconds and broadcasts them as a
 * WarningsChangedEvent. One shared instance owns a DispatcherTimer, and each tick calls
 * RequestErrorsAndWarnings. That method asks the device model for the network's errors, decodes
 * each node's log entries into timestamped messages and adds the position-check results.
 * Downloading a diagnostic log and resetting errors both stop the timer first and restart it from
 * their completion callbacks, so polling is paused while they run. Nothing is polled until Model
 * and its DeviceModel are assigned.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using CommsModel;
using DorlaTia.BlackfinCore;
using VelriBex;
using EVRONO.Windows;
using UniversalModel;


namespace EVRONO
{
	/// <summary>
	/// Single shared instance: the constructor is private and instances come only from GetInstance.
	/// </summary>
	public sealed class ErrorsAndWarningsModel
	{
		//Constructors
		private ErrorsAndWarningsModel()
		{
			this.errorWarningTimer = new DispatcherTimer();
			this.errorWarningTimer.Interval = TimeSpan.FromMilliseconds(3000);
			this.errorWarningTimer.Tick += ErrorWarningTimer_Tick;

			if(this.Model != null)
			{
				this.RequestErrorsAndWarnings(null);
			}

			this.errorWarningTimer.Start();
		}

		//Properties

		internal PeopleCounterAlgorithmLayer Model { get; set; }

		//Methods
		internal static ErrorsAndWarningsModel GetInstance()
		{
			// The instance is built on the first call. A DispatcherTimer created without a
			// dispatcher ties itself to the calling thread's dispatcher, so that thread is where
			// every later tick runs.
			if(ErrorsAndWarningsModel.instance==null)
			{
				ErrorsAndWarningsModel.instance = new ErrorsAndWarningsModel();
			}
			return(ErrorsAndWarningsModel.instance);
		}

		internal void StopPollingForErrorsAndWarnings()
		{
			this.errorWarningTimer.Stop();
		}

		internal void StartPollingForErrorsAndWarnings()
		{
			this.errorWarningTimer.Start();
		}

		internal void DownloadAndSaveDiagnosticLog(CommsManager commsManager, IEnumerable<CommsObjectState> commsObjects, Stream stream, Action<bool> handler)
		{
			// With no nodes, the handler is called with false straight away and polling is never
			// stopped.
			if(commsObjects==null || commsObjects.Count()==0)
			{
				handler(false);
				return;
			}
			this.StopPollingForErrorsAndWarnings();
			List<CommsObjectState> nodes = new List<CommsObjectState>();
			// Skips ER devices and the node with CAN ID 0x7B, and passes new CommsObjectState
			// objects built from each node's CoreVbf rather than the originals.
			foreach(CommsObjectState node in commsObjects.Where(c => c.DeviceType != DeviceEnumeration.ER && c.CanID!=0x7B))
			{
				nodes.Add(new CommsObjectState(node.CoreVbf));
			}
			try
			{
				Action<bool, Dictionary<int, Dictionary<uint, LogEntry>>> callback = (pass, dictionary) =>
				{
					if(handler!=null)
					{
						// Counts the entries across every node. A pass that returned zero entries
						// is reported as a failure, and the log is written to the stream only on a
						// real pass.
						int count = dictionary.SelectMany(d => d.Value).Count();
						if(count<=0)
						{
							pass = false;
						}
						if(pass)
						{
							PeopleCounterAlgorithmLayerDeviceModel.CreateDiagnosticLog(stream, dictionary);
						}
						handler(pass);
						// Polling resumes here only when a handler was supplied.
						this.StartPollingForErrorsAndWarnings();
					}
				};
				// Without a device model, this falls back to the static overload, which takes the
				// comms manager and no cancellation tokens.
				if(this.Model==null || this.Model.DeviceModel==null)
				{
					PeopleCounterAlgorithmLayerDeviceModel.GetNetworkErrorsAndWarnings(commsManager, (List<CommsTaskQueueCancellationToken>)null, nodes, callback, true);
				}
				else
				{
					this.Model.DeviceModel.GetNetworkErrorsAndWarnings(nodes, callback, true);
				}
			}
			catch(InvalidOperationException)
			{
				if(handler!=null)
				{
					handler(false);
					this.StartPollingForErrorsAndWarnings();
				}
			}
		}

		internal void RequestErrorsAndWarnings(Action<bool, WarningsModel> handler)
		{
			if(this.Model==null)
			{
				// Throws instead of reporting through the handler. The timer tick checks Model
				// first, so polling never reaches this.
				throw(new InvalidOperationException("Model can not be null"));
			}
			try
			{
				PeopleCounterAlgorithmLayerDeviceModel device = this.Model.DeviceModel;
				System.Collections.ObjectModel.ReadOnlyCollection<CommsObjectState> commsObjects = this.Model.GroupModel.MasterAndCountingNodes;
				device.GetNetworkErrorsAndWarnings(commsObjects, pass =>
				{
					WarningsModel model = new WarningsModel();

					if(pass)
					{
						// After a pass, the results are read back from each node's DiagnosticsLog
						// rather than from the callback.
						foreach(CommsObjectState unit in this.Model.GroupModel.MasterAndCountingNodes)
						{
							foreach(LogEntry entry in unit.DiagnosticsLog.Entries.Values)
							{
								DateTime dt = this.PritaraTimeToDateTime(entry.TimeStamp);
								// Bit 0x00800000 marks a fatal entry, which is shown with its type
								// in hex without leading zeros: type 0x00800012 gives
								// "[0x800012]".
								if((entry.Type & 0x00800000) == 0x00800000)
								{
									model.UnitWarnings.Add(new WarningItemModel(){ DateTimeRecorded = dt, Warning = "[" + dt.ToShortDateString() + " " +
									                                                                                                dt.ToShortTimeString() + "]" +
									                                                                                                Resource.WARNINGS_AND_ERRORS_FATAL_ERROR +
									                                                                                                " [0x" + entry.Type.ToString("X") + "]"
									});
								}
								else if((entry.Type & 0x00400000) == 0x00400000)
								{
									//specific error messages, not fatal
									if(entry.Type==0x00400003 ||
									   entry.Type==0x00400004 ||
									   entry.Type==0x00400009)
									{
										// Only types 0x00400003, 0x00400004 and 0x00400009 under
										// bit 0x00400000 produce a message. Each message is the
										// timestamp followed by a set, clear or still-at label.
										string message = "[" + dt.ToShortDateString() + " " + dt.ToShortTimeString() + "] ";
										if(entry.Type == 0x00400003)
										{
											message += Resource.WARNINGS_AND_ERRORS_SET + ": ";
										}
										if(entry.Type == 0x00400004)
										{
											message += Resource.WARNINGS_AND_ERRORS_CLEAR + ": ";
										}
										if(entry.Type == 0x00400009)
										{
											message += Resource.WARNINGS_AND_ERRORS_STILL_AT + ": ";
										}
										int id = 0;
										MemoryStream ms = new MemoryStream(entry.Data);
										BinaryReader br = new BinaryReader(ms);
										// The ID is the first four bytes of Data, read
										// little-endian by BinaryReader. ReadInt32 throws
										// EndOfStreamException if Data holds fewer than four
										// bytes.
										id = br.ReadInt32();
										switch(id)
										{
											case 1:
												message += Resource.WARNINGS_AND_ERRORS_ID_NOT_CONFIGURED;
												break;

											case 2:
												message += Resource.WARNINGS_AND_ERRORS_NODE_NOT_RESPONDING;
												break;

											case 3:
												message += Resource.WARNINGS_AND_ERROR_NODE_NOT_BEING_POLLED;
												break;

											case 4:
												message += Resource.WARNINGS_AND_ERROR_ID_CLASH;
												break;

											case 5:
												message += Resource.WARNINGS_AND_ERRORS_OVERLAPPING_UNITS;
												break;

											case 6:
												message += Resource.WARNINGS_AND_ERRORS_EXCESSIVE_VOLTAGE;
												break;

											default:
												//not an error message
												if(id >= 7)
												{
													message += Resource.WARNINGS_AND_ERRORS_WARNING_LEVEL + "[" +
													           id.ToString() + "]";
												}
												break;
										}
										model.UnitWarnings.Add(new WarningItemModel(){ DateTimeRecorded = dt, Warning = message });
									}
								}
							}
						}
					}
					else
					{
						// On failure, the handler gets an empty model and the position checks are
						// skipped.
						if(handler!=null)
						{
							handler(false, model);
						}
						return;
					}

					// Position results carry the current UTC time rather than a log time, and
					// errors are added before warnings.
					PeopleCounterPositionChecks.UnitPositioningResults results = this.Model.DeviceModel.ValidatePositions();
					foreach(string s in results.ErrorStrings)
					{
						model.PositionWarnings.Add(new WarningItemModel() { DateTimeRecorded = DateTime.UtcNow, Warning = s });
					}
					foreach(string s in results.WarningStrings)
					{
						model.PositionWarnings.Add(new WarningItemModel() { DateTimeRecorded = DateTime.UtcNow, Warning = s });
					}
					if(handler!=null)
					{
						handler(true, model);
					}
					return;
				}, false);
			}
			catch(InvalidOperationException)
			{
				if(handler!=null)
				{
					handler(false, new WarningsModel());
				}
				return;
			}
		}

		internal void ResetErrorsAndWarnings(Action<bool> handler)
		{
			this.StopPollingForErrorsAndWarnings();
			try
			{
				PeopleCounterAlgorithmLayerDeviceModel device = this.Model.DeviceModel;
				System.Collections.ObjectModel.ReadOnlyCollection<CommsObjectState> commsObjects = this.Model.GroupModel.MasterAndCountingNodes;
				device.ResetDeviceErrorsAndWarnings(commsObjects, result =>
				{
					if(handler!=null)
					{
						handler(result == CommsTaskResult.PASS);
					}
					// Broadcasts an empty WarningsModel after every reset, pass or fail, which
					// clears what listeners show until the next successful poll.
					PritaraEventManager.GetInstance().FireEvent<WarningsChangedEvent>(new WarningsChangedEvent() { Warnings = new WarningsModel() });
					this.StartPollingForErrorsAndWarnings();
					return;
				});
			}
			catch(InvalidOperationException)
			{
				if(handler!=null)
				{
					handler(false);
				}
				this.StartPollingForErrorsAndWarnings();
				return;
			}
		}

		//Delegates
		private void ErrorWarningTimer_Tick(object sender, EventArgs e)
		{
			// Ticks do nothing while Model or DeviceModel is unset. Failed polls are not
			// broadcast, so listeners keep the last successful warnings.
			if(this.Model!=null && this.Model.DeviceModel!=null)
			{
				this.RequestErrorsAndWarnings((result, model) =>
				{
					if(result)
					{
						PritaraEventManager.GetInstance().FireEvent<WarningsChangedEvent>(new WarningsChangedEvent() { Warnings = model } );
					}
				});
			}
		}

		//Helper Methods
		private DateTime PritaraTimeToDateTime(uint tm)
		{
			// PritaraTime is sent as the number of seconds since 00:00:00, January 1, 2000.
			DateTime dt;
			dt = new DateTime(2000, 1, 1,0,0,0,0, DateTimeKind.Utc);
			// The result is UTC, and the callers format it without converting to local time. For
			// example, tm 3600 lands one hour after the epoch.
			dt = dt.AddSeconds((double)tm);
			return(dt);
		}

		//Member Variables
		private static ErrorsAndWarningsModel instance;
		/// <summary>
		/// Fires every 3000 ms once started. It is paused during downloads and resets.
		/// </summary>
		private DispatcherTimer errorWarningTimer;
	}
}
