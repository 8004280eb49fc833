/*
 * Holds the startup step machine as a process-wide singleton and owns the IPS connection it
 * drives. The current step lives in _step: NextStep and ConnectToIPS move to the next
 * ConnectionStep by incrementing, the Set…State methods jump to a named value, and each change
 * fires ModelUpdated to its single subscriber. The IPS object is created lazily on first use of
 * Ips, after ICI discovery picks a server whose address shares its first two octets with the
 * ICI_NETWORK variable or its built-in default. Purger, IsConfigLoaded and GetConfigInfo all read
 * state from that connection's main node.
 */
using ABB.Robotics.Paint;
using ABB.Robotics.Paint.Logging;
using ABB.Robotics.Paint.TPU;
using ici.ips;
using System;
using System.Threading;
using System.Net;
using ici;
using System.Collections.Generic;

namespace ControllerStartup
{
    internal class StartupVM : IDisposable
    {
		public delegate void GuiDelegate();

		/// <summary>
		/// Created on the first GetStartupVM call and kept for the life of the process; the
		/// constructor is private, so this is the only instance.
		/// </summary>
		private static StartupVM _current;
        private event EventHandler _modelUpdated;

        private IPS _ips;
		/// <summary>
		/// Static and never reset to null, so once a matching node is found the address stays set
		/// for later discovery rounds.
		/// </summary>
		private static string _serverAddress;
        private ConnectionStep _step;
        /// <summary>
        /// Last step written to the log; LogStep compares against it to report each transition only
        /// once.
        /// </summary>
        private ConnectionStep _previousStep;
        private Timer _timer;
		private object _timerLock=new object();
		/// <summary>
		/// Latches true in ShowConfigScreen once load_complete is seen, after which the node is no
		/// longer queried.
		/// </summary>
		private bool _cfgLoadComplete;

		public static StartupVM GetStartupVM()
		{
            try
            {
                if (_current == null)
                    _current = new StartupVM();
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
                throw;
            }

			return _current;
		}

        StartupVM()
        {
        }

        internal ConnectionStep Step
        {
            get
            {
                return _step;
            }
        }

        /// <summary>
        /// The first access blocks the calling thread, polling once per second until a server in
        /// the matching network answers Who(). It can hang forever if none ever appears.
        /// </summary>
        IPS Ips
        {
            get
            {
                if (_ips == null)
                {
                        // DiscoveredServerAddresses sets _serverAddress as a side effect. It stays
                        // null while no node lies in the matching subnet, so polling goes on.
                        while ((DiscoveredServerAddresses().Length < 1) || _serverAddress == null)
                        {
                            Log.Msg(Log.Severity.INFORMATION, "No ici server detected!.");
                            System.Threading.Thread.Sleep(1000);
                        }
                        // Parse needs a literal IP address string, which is what discovery stores
                        // in _serverAddress.
                        _ips = new IPS(IPAddress.Parse(_serverAddress));
                        
						if (_ips != null)
						{
							// Both handlers filter on the main node, so only that node's log
							// messages and state changes are forwarded to the log.
							_ips.OnLogMessage += _ips_OnLogMessage;
							_ips.OnStateChange += _ips_OnStateChange;
						}
				}
                return _ips;
            }
        }

		static string[] DiscoveredServerAddresses()
		{
			List<string> addrs = new List<string>();
			IciNode[] nodes;

			IciClientNode client = IciClientNode.Instance;
			nodes = client.Who();
			System.Net.IPHostEntry myHost = System.Net.Dns.GetHostEntry(System.Net.Dns.GetHostName());
			if (nodes.Length > 0)
			{
				if (nodes.Length > 1)
				{
					Log.Msg(Log.Severity.INFORMATION, "Discovered more than one ICI server!.");
				}
				foreach (IciNode node in nodes)
				{
					string network = Environment.GetEnvironmentVariable("ICI_NETWORK") ?? "192.168.0.1";

					// When several nodes match, the loop keeps the last matching one, because each
					// match overwrites _serverAddress.
					if (CheckWhetherInSameNetwork(network, "255.255.0.0", node.Address))
					{
						_serverAddress = node.Address;
					}
					// Every node is returned whether it matches or not, so a non-empty result
					// alone does not mean a server was chosen.
					addrs.Add(node.Address);
					Log.Msg(Log.Severity.VERBOSE, "Discovered IciNode: '" + node.ToString() + "'");
				}
			}
			return addrs.ToArray();
		}

		static bool CheckWhetherInSameNetwork(string firstIP, string subNet, string secondIP)
		{
			uint intsubNet = ConvertIPToUint(subNet);

			uint intFirstIP = ConvertIPToUint(firstIP);
			uint intSecondIP = ConvertIPToUint(secondIP);
			uint result1 = intFirstIP & intsubNet;
			uint result2 = intSecondIP & intsubNet;
			if (result1 == result2)
				return true;
			return false;
		}
		/// <summary>
		/// Packs the four bytes with the first octet lowest: a.b.c.d becomes d&lt;&lt;24 |
		/// c&lt;&lt;16 | b&lt;&lt;8 | a. This fits only IPv4, because an IPv6 address yields
		/// sixteen bytes and only the first four would be read.
		/// </summary>
		static public UInt32 ConvertIPToUint(string ipAddress)
		{
			System.Net.IPAddress address = System.Net.IPAddress.Parse(ipAddress);
			uint result;
			byte[] bytes = address.GetAddressBytes();
			result = ((uint)(bytes[3]) << 24);
			result += ((uint)(bytes[2])) << 16;
			result += ((uint)(bytes[1]) << 8);
			result += ((bytes[0]));

			return result;
		}

        public event EventHandler ModelUpdated
        {
            add  
            {
                // A handler is added only while none is registered, so a second subscriber is
                // silently dropped; adding one also fires the event at once.
                if(_modelUpdated==null || _modelUpdated.GetInvocationList().Length<1)
                    _modelUpdated += value;

				FireModelUpdated();
            }
            remove 
            { 
                _modelUpdated -= value;

                // Resets the field to null once the last handler is gone, so FireModelUpdated's
                // null check skips the invoke.
                if (_modelUpdated != null && _modelUpdated.GetInvocationList().Length < 1)
                    _modelUpdated = null;
            }
        }

        void _ips_OnStateChange(IciNode node, NodeState newState, NodeState oldState)
        {
            if (node.BelongsTo(_ips.MainNode))
                Log.Msg(Log.Severity.BROADCAST, "OnStateChange: " + oldState.ToString() + " -> " + newState.ToString());
        }

        void _ips_OnLogMessage(IciNode node, LogMessage msg)
        {
            if (node.BelongsTo(_ips.MainNode))
                Log.Msg(msg.Severity, msg.ToString());
        }

        private void FireModelUpdated()
        {
            try
            {
                // Handler exceptions are logged here and not passed back, so NextStep and the
                // other step changers do not throw because of a handler.
                if (_modelUpdated != null)
                    _modelUpdated.Invoke(this, new EventArgs());
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        internal ici.ips.config_info GetConfigInfo()
        {
            try
            {
                // Returns null while no connection exists, so polling progress never starts the
                // blocking discovery in Ips.
                if (_ips == null)
                    return null;

                    return config_info.GetFrom(Ips.MainNode);
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }

            return null;
        }

        private bool disposed = false;
		
		
		private void Dispose(bool disposing)
		{
			if (!this.disposed)
			{
				if (disposing)
				{
					if (_timer != null)
					{
						_timer.Dispose();
						_timer = null;
					}

					if (_ips != null)
					{
						_ips.Dispose();
						_ips = null;
					}
				}
			}
			// Set outside the check, so a second Dispose call finds both resources already null
			// and does nothing.
			disposed = true;         
		}

		#region IDispose Methods
		/*---------------------------------------------------------------------------*\

		Method: IDispose methods

			Note:	Dispose methods must be safe to call when the system is
					in an unstable state.  It is assumed that all resources
					to be freed are still in a valid state.

		\*---------------------------------------------------------------------------*/

		#region ManualDisposeMethods

		public void Dispose()
		{
			// Call the overloaded Dispose method
			Dispose(true);

			// Prevent the object from being added to the finalization queue by the GC.
			System.GC.SuppressFinalize(this); 
		}

		internal bool ShowConfigScreen()
		{
			try
			{
				if ((_cfgLoadComplete == false))
				{
					// If GetConfigInfo returns null, the member access throws and the catch
					// returns the latched value, which is still false at that point.
					_cfgLoadComplete = GetConfigInfo().load_complete;
				}

				return _cfgLoadComplete;
			}
			catch (Exception ex)
			{
				Log.Exception(ex);
			}

			return _cfgLoadComplete;
		}

        #endregion

		internal Purger Purger
		{
			get
			{
				// The first use goes through Ips, which creates the connection and can block until
				// a server is found.
				return Ips.Purger;
			}
		}

		internal void ConnectToIPS()
		{
            // Stays on the current step unless the main node is in Connecting; the caller's
            // polling then retries later.
            if(Ips.MainNode.State==NodeState.Connecting)
            {
                _step++;
                FireModelUpdated();
            }
		}

		internal void NextStep()
		{
			// Relies on ConnectionStep being declared in sequence order, because the next step is
			// simply the next enum value.
			_step++;
			FireModelUpdated();
		}

		internal bool IsConfigLoaded()
		{
			return Ips.MainNode.IsConfigLoaded;
		}

		internal void SetNonExState()
		{
			Log.Msg(Log.Severity.BROADCAST, "SetNonExState");
			_step = ConnectionStep.NonEx;
			FireModelUpdated();
		}

		internal void SetStartingTPUState()
		{
			Log.Msg(Log.Severity.BROADCAST, "SetStartingTPUState");
			_step = ConnectionStep.StartingTPU;
			FireModelUpdated();
		}

		internal void SetVerifyConfigState()
		{
			Log.Msg(Log.Severity.BROADCAST, "SetVerifyConfigState");
			_step = ConnectionStep.VerifyConfig;
			FireModelUpdated();
		}


		internal void LogStep()
		{
			if (_step != _previousStep)
			{
				Log.Msg(Log.Severity.BROADCAST, _previousStep.ToString() + " -> " + _step.ToString());
				_previousStep = _step;
			}
		}
    }

	#endregion
}
