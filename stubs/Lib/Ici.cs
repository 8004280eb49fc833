// Stand-in for the controller's ICI server and its client library. Nothing is built in: the
// servers and every answer come from the text file that the environment variable ICI_SERVER
// names, read again on every call: a section [address] per server, then name=value lines named
// after the members they feed, and message=SEVERITY text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using ABB.Robotics.Paint.Logging;

namespace ici
{
	public enum NodeState { Disconnected, Connecting, Connected, Running }

	public class IciClientNode
	{
		public static readonly IciClientNode Instance = new IciClientNode();

		/// <summary>One node per section of the server file; none without the file.</summary>
		public IciNode[] Who()
		{
			List<IciNode> nodes = new List<IciNode>();
			foreach (string address in Servers().Keys)
				nodes.Add(new IciNode(address));
			return nodes.ToArray();
		}

		internal static Dictionary<string, Dictionary<string, string>> Servers()
		{
			Dictionary<string, Dictionary<string, string>> servers = new Dictionary<string, Dictionary<string, string>>();
			string file = Environment.GetEnvironmentVariable("ICI_SERVER");
			if (file == null || !File.Exists(file))
				return servers;

			Dictionary<string, string> values = null;
			foreach (string raw in File.ReadAllLines(file))
			{
				string line = raw.Trim();
				int equals = line.IndexOf('=');
				if (line.StartsWith("[") && line.EndsWith("]"))
					servers[line.Substring(1, line.Length - 2)] = values = new Dictionary<string, string>();
				else if (values != null && equals > 0)
					values[line.Substring(0, equals).Trim()] = line.Substring(equals + 1).Trim();
			}
			return servers;
		}
	}

	public class IciNode
	{
		public IciNode(string address)
		{
			Address = address;
		}

		public string Address { get; private set; }

		public NodeState State
		{
			get { return (NodeState)Get("State", typeof(NodeState)); }
		}

		public bool IsConfigLoaded
		{
			get { return (bool)Get("IsConfigLoaded", typeof(bool)); }
		}

		/// <summary>Same server.</summary>
		public bool BelongsTo(IciNode node)
		{
			return node != null && node.Address == Address;
		}

		public override string ToString()
		{
			return Address;
		}

		/// <summary>The value of this server's line, empty when the file has none.</summary>
		internal string Value(string name)
		{
			Dictionary<string, string> values;
			string value;
			if (IciClientNode.Servers().TryGetValue(Address, out values) && values.TryGetValue(name, out value))
				return value;
			return string.Empty;
		}

		/// <summary>The value of this server's line as the given type, its default when the file has none.</summary>
		internal object Get(string name, Type type)
		{
			string value = Value(name);
			if (type == typeof(string))
				return value;
			if (value.Length == 0)
				return Activator.CreateInstance(type);
			if (type.IsEnum)
				return Enum.Parse(type, value, true);
			return Convert.ChangeType(value, type);
		}
	}

	public class LogMessage
	{
		private string _text;

		/// <summary>Reads "SEVERITY text".</summary>
		public LogMessage(string line)
		{
			string[] parts = line.Split(new char[] { ' ' }, 2);
			Severity = (Log.Severity)Enum.Parse(typeof(Log.Severity), parts[0], true);
			_text = parts.Length > 1 ? parts[1] : string.Empty;
		}

		public Log.Severity Severity { get; private set; }

		public override string ToString()
		{
			return _text;
		}
	}
}

namespace ici.ips
{
	public enum Existing { No, Yes }

	public delegate void StateChangeHandler(IciNode node, NodeState newState, NodeState oldState);
	public delegate void LogMessageHandler(IciNode node, LogMessage msg);

	public class Purger
	{
		private IciNode _node;

		internal Purger(IciNode node)
		{
			_node = node;
		}

		public Existing IsPurgeExisting
		{
			get { return (Existing)_node.Get("IsPurgeExisting", typeof(Existing)); }
		}

		public bool Purged
		{
			get { return (bool)_node.Get("Purged", typeof(bool)); }
		}
	}

	/// <summary>The fields are read from the node's lines of the same names.</summary>
	public class config_info
	{
		public bool load_complete;
		public int files_loaded;
		public int files_failed;
		public int items_total;
		public string curfile_filename;
		public int curfile_linenumber;
		public int curfile_itemcount;
		public string curfile_waiting4;

		public static config_info GetFrom(IciNode node)
		{
			config_info info = new config_info();
			foreach (FieldInfo field in typeof(config_info).GetFields())
				field.SetValue(info, node.Get(field.Name, field.FieldType));
			return info;
		}
	}

	/// <summary>
	/// Connection to the server at one address. About every 500 ms it reads the file again and
	/// raises OnStateChange and OnLogMessage for each server whose State or message has changed.
	/// </summary>
	public class IPS : IDisposable
	{
		private Timer _timer;
		private Dictionary<string, NodeState> _states = new Dictionary<string, NodeState>();
		private Dictionary<string, string> _messages = new Dictionary<string, string>();

		public event StateChangeHandler OnStateChange;
		public event LogMessageHandler OnLogMessage;

		public IPS(IPAddress address)
		{
			MainNode = new IciNode(address.ToString());
			Purger = new Purger(MainNode);
			Poll(null);
			_timer = new Timer(Poll, null, 500, 500);
		}

		public IciNode MainNode { get; private set; }

		public Purger Purger { get; private set; }

		private void Poll(object state)
		{
			lock (_states)
			{
				try
				{
					foreach (IciNode node in IciClientNode.Instance.Who())
					{
						NodeState newState = node.State;
						string message = node.Value("message");
						NodeState oldState;
						string oldMessage;

						if (_states.TryGetValue(node.Address, out oldState) && oldState != newState && OnStateChange != null)
							OnStateChange(node, newState, oldState);
						if (_messages.TryGetValue(node.Address, out oldMessage) && oldMessage != message && message.Length > 0 && OnLogMessage != null)
							OnLogMessage(node, new LogMessage(message));

						_states[node.Address] = newState;
						_messages[node.Address] = message;
					}
				}
				catch (Exception ex)
				{
					Log.Exception(ex);
				}
			}
		}

		public void Dispose()
		{
			_timer.Dispose();
		}
	}
}
