// Stand-in for System.Messaging (MSMQ), shared/DESIGN.md: MSMQ can't be had here, and Mono's
// System.Messaging throws NotImplementedException in MessageQueue.EnableConnectionCache. These are
// the members the runtime's logger calls, over a local queue: a folder per queue path, a file per
// message, so messages outlive the process that sent them. A path that is not rooted
// (".\private$\log") is a folder under <temp>/queues, its backslashes separating folders. Messages
// come off the queue as in MSMQ: higher priority first, then in the order they were sent.
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace System.Messaging {
	public enum MessagePriority { Lowest, VeryLow, Low, Normal, AboveNormal, High, VeryHigh, Highest }

	public enum MessageQueueAccessRights { GenericRead, FullControl }

	/// <summary>Turns a message body into the bytes kept on the queue, and back.</summary>
	public interface IMessageFormatter {
		byte[] Write(object body);
		object Read(byte[] data);
	}

	public class BinaryMessageFormatter : IMessageFormatter {
		public byte[] Write(object body) {
			MemoryStream stream = new MemoryStream();
			new BinaryFormatter().Serialize(stream, body);
			return stream.ToArray();
		}

		public object Read(byte[] data) {
			return new BinaryFormatter().Deserialize(new MemoryStream(data));
		}
	}

	public class Message : IDisposable {
		internal object body;
		internal byte[] data; // the body as the formatter wrote it, for a message read off a queue
		internal IMessageFormatter formatter;

		public Message(object body, IMessageFormatter formatter) {
			this.body = body;
			this.formatter = formatter;
		}

		public string Label { get; set; } = "";
		public MessagePriority Priority { get; set; } = MessagePriority.Normal;
		/// <summary>Kept with the message; every message here is on disk either way.</summary>
		public bool Recoverable { get; set; }
		/// <summary>Given when the message is sent; ReceiveById takes it.</summary>
		public string Id { get; internal set; }

		/// <summary>A message read off a queue is read with the queue's formatter on first use.</summary>
		public object Body {
			get {
				if (body == null && data != null) body = formatter.Read(data);
				return body;
			}
		}

		public void Dispose() {
			body = null;
			data = null;
		}
	}

	public class MessageQueue {
		// The folders of queue paths opened while the cache is on.
		private static readonly Dictionary<string, string> folders = new Dictionary<string, string>();
		private static int sent;
		private readonly string folder;

		public MessageQueue(string path) {
			folder = FolderOf(path);
		}

		public static bool EnableConnectionCache { get; set; }
		public IMessageFormatter Formatter { get; set; }

		public static void ClearConnectionCache() {
			lock (folders) folders.Clear();
		}

		private static string FolderOf(string path) {
			lock (folders) {
				string folder;
				if (!folders.TryGetValue(path, out folder)) {
					folder = Path.GetFullPath(Path.Combine(Path.GetTempPath(), "queues", path.Replace('\\', Path.DirectorySeparatorChar)));
					if (EnableConnectionCache) folders[path] = folder;
				}
				return folder;
			}
		}

		public static bool Exists(string path) {
			return Directory.Exists(FolderOf(path));
		}

		public static MessageQueue Create(string path) {
			Directory.CreateDirectory(FolderOf(path));
			return new MessageQueue(path);
		}

		/// <summary>
		/// Keeps the grant in the queue's folder (file "permissions"); the account must be a user or
		/// group of this machine.
		/// </summary>
		public void SetPermissions(string user, MessageQueueAccessRights rights) {
			bool known = false;
			foreach (string accounts in new[] { "/etc/passwd", "/etc/group" })
				foreach (string line in File.ReadAllLines(accounts))
					known |= line.StartsWith(user + ":", StringComparison.Ordinal);
			if (!known) throw new InvalidOperationException("Account '" + user + "' is not known on this machine.");
			File.AppendAllText(Path.Combine(folder, "permissions"), user + " " + rights + "\n");
		}

		public void Send(object obj, string label) {
			Message message = new Message(obj, Formatter);
			message.Label = label;
			Send(message);
		}

		/// <summary>
		/// Writes the message as one file, named so that names sort in receive order: priority,
		/// time sent, a count within the process, and a Guid against other processes.
		/// </summary>
		public void Send(Message message) {
			byte[] data = message.formatter.Write(message.body);
			string id = String.Format("{0}-{1:D19}-{2:D9}-{3:N}", MessagePriority.Highest - message.Priority,
				DateTime.UtcNow.Ticks, Interlocked.Increment(ref sent), Guid.NewGuid());
			string file = Path.Combine(folder, id);
			using (BinaryWriter writer = new BinaryWriter(File.Create(file + ".tmp"))) {
				writer.Write(message.Label);
				writer.Write((int) message.Priority);
				writer.Write(message.Recoverable);
				writer.Write(data.Length);
				writer.Write(data);
			}
			// Only whole files carry the extension that Peek looks for.
			File.Move(file + ".tmp", file + ".msg");
			message.Id = id;
		}

		/// <summary>The first message in receive order, left on the queue; waits for one if empty.</summary>
		public Message Peek() {
			while (true) {
				string[] files = Directory.GetFiles(folder, "*.msg");
				if (files.Length == 0) {
					Thread.Sleep(100);
					continue;
				}
				Array.Sort(files, StringComparer.Ordinal);
				try {
					return Read(files[0], Path.GetFileNameWithoutExtension(files[0]));
				} catch (FileNotFoundException) {
					// received by someone else meanwhile
				}
			}
		}

		/// <summary>Takes the message with this id off the queue.</summary>
		public Message ReceiveById(string id) {
			string file = Path.Combine(folder, id + ".msg");
			if (Path.GetFileName(id) != id || !File.Exists(file))
				throw new InvalidOperationException("Message '" + id + "' is not in the queue.");
			// Moved first, so a second receiver finds it gone.
			File.Move(file, file + ".taken");
			Message message = Read(file + ".taken", id);
			File.Delete(file + ".taken");
			return message;
		}

		private Message Read(string file, string id) {
			using (BinaryReader reader = new BinaryReader(File.OpenRead(file))) {
				Message message = new Message(null, Formatter);
				message.Label = reader.ReadString();
				message.Priority = (MessagePriority) reader.ReadInt32();
				message.Recoverable = reader.ReadBoolean();
				message.data = reader.ReadBytes(reader.ReadInt32());
				message.Id = id;
				return message;
			}
		}
	}
}
