/*
 * Area of interest whose locus follows a player's root entity, with a locus size read from config
 * (default 2), unless an override block set is present. In that case GetBlocks returns the
 * override set instead of the locus blocks.
 */
using System.Collections.Generic;
using TerrainEngine;
using UnityEngine;

namespace ylands {	
	public class PlayerAreaOfInterest : LocusAreaOfInterest {

		private Player _target;
		private LongSet _overrideBlocks;

		private static readonly LongSet _emptyLongSet = new LongSet();

		public PlayerAreaOfInterest(Player target, TerrainInformation info, YlandSettings settings)
			: base(info, settings, GetLocusSize()) {		
			Target = target;
		}

		static int GetLocusSize() {
			int size = GameConfig.GetInt("LoadLocusSize", 2);
			return size;
		}

		public Player Target {
			get {
				return _target;
			}
			set {
				_target = value;
				// Without a target, a shared empty set stands in as the override, so GetBlocks
				// never reaches the base locus, which would read Position from a null target.
				// Setting a target again drops that placeholder but keeps any real override.
				if (_target == null && OverrideBlocks == null) {
					OverrideBlocks = _emptyLongSet;
				} else if (_target != null && ReferenceEquals(_overrideBlocks, _emptyLongSet)) {
					_overrideBlocks = null;
				}
			}
		}

		public LongSet OverrideBlocks {
			get {
				return _overrideBlocks;
			}
			set {
				_overrideBlocks = value;
				if (_overrideBlocks == null) {
					// Re-applying the target rule puts the empty placeholder back when no target
					// is set.
					Target = _target;
				}
			}
		}

		public override LongSet GetBlocks() {
			if (OverrideBlocks != null) {
				return OverrideBlocks;
			}
			return base.GetBlocks();
		}

		public Vector3 Position {
			get {
				return Target.GetRootEntity().Position;
			}
		}

		#region implemented abstract members of LocusAreaOfInterest

		protected override Vector3 GetLocusPosition() {
			return Position;
		}

		#endregion
	}
}
