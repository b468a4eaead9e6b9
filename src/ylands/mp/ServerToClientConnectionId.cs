/*
 * Identifies a server-side client connection by an index and a version, and treats two ids as
 * equal only when both match, so the same index with a different version is a different
 * connection.
 */
using System;

namespace ylands.mp {

	public struct ServerToClientConnectionId : IEquatable<ServerToClientConnectionId> {

		public readonly ushort Index;
		public readonly ushort Version;

		public ServerToClientConnectionId(ushort index, ushort version) {
			Index = index;
			Version = version;
		}

		public override string ToString() {
			// Index 3, version 2 gives "3v2".
			return $"{Index}v{Version}";
		}

		#region IEquatable

		public bool Equals(ServerToClientConnectionId other) {
			return other.Index == Index && other.Version == Version;
		}

		public override bool Equals(object obj) {
			return obj is ServerToClientConnectionId &&
				Equals((ServerToClientConnectionId)obj);
		}

		public override int GetHashCode() {
			// Version fills the upper 16 bits and Index the lower 16, so distinct ids never
			// collide: index 3, version 2 gives 131075.
			return (Version << 16) | Index;
		}

		public static bool operator ==(ServerToClientConnectionId a, ServerToClientConnectionId b) {
			return a.Equals(b);
		}

		public static bool operator !=(ServerToClientConnectionId a, ServerToClientConnectionId b) {
			return !a.Equals(b);
		}

		#endregion
	}

}
