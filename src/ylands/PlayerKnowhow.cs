/*
 * Tracks which items, item classes, recipes and key entities a player has met, and learns recipes
 * once their ingredients have been seen. The saved state (encountered items, known recipes, key
 * entities and crafting history) is written and read as counts of int IDs. The class sets and
 * unknown-ingredient sets are rebuilt by InitializeHostData, which must run after a load and after
 * AssignCharacter because it reads the player's inventory. On the master, inventory additions feed
 * EncounterItem, which marks the item and its classes. When an awaited ingredient turns up,
 * DiscoverAllEligibleRecipes fires learn events that chain into workstation recipes.
 */
using System.Collections.Generic;
using ylands.persistence;
using UnityEngine;

namespace ylands
{
	/// <summary>
	/// Persisted and networked game state relevant to the question what information a player has unlocked and can see.
	/// </summary>
	/// <remarks>
	/// <para>Each <see cref="Player"/> instance has an instance of this class which can be accessed through <see cref="Player.KnowHow"/>.</para>
	/// <para>The actual data stored consists of the items the player has encountered, the recipes and key entities the player knows,
	/// as well as the order in which the known recipes were last crafted.</para>
	/// </remarks>
	public partial class PlayerKnowhow : IBinarySerializable
	{
		/// <summary>
		/// Console command that round-trips the local player's knowhow through the SaveLoad binary
		/// format, rebuilds the derived host data on the copy, and warns if Matches finds any
		/// difference.
		/// </summary>
		class TestSerialization : ConsoleCommand
		{
			private TestSerialization() : base("tpks", "test player knowhow serialization") { }

			public override void Process(ConsoleCommand.ExecutionContext context)
			{
				var original = g.Player.KnowHow;
				var writeCtx = new ObjectWriteContext(ObjectSerializationFlags.SaveLoad, null);
				var ser = new BinarySerializer();
				original.SerializeToBinary(ser, writeCtx);
				var copy = new PlayerKnowhow();
				copy.DeserializeFromBinary(new BinaryDeserializer(ser.Bytes, 0), new ObjectReadContext(ObjectSerializationFlags.SaveLoad, g.World, -1, -1, null), BinaryFormatVersion);
				copy.AssignCharacter(g.Player);
				copy.InitializeHostData();
				if (!copy.Matches(original))
					context.WarningMessage("fail");
			}
		}

        public const int BinaryFormatVersion = 2;

        /// <summary>
        /// May become invalid temporarily in network clients
        /// </summary>
        private Player _player;

        private HashSet<ItemPrototype> _encounteredItems;

        private HashSet<EntityPrototype> _knownKeyEntities;
        private HashSet<Recipe> _knownRecipes;
        //stack which describes the order the known recipes were last crafted
        private List<Recipe> _craftingHistory;

        //Following mainly used for determining which recipes are known or eligible
        private TagSet _encounteredClasses;
        /// <summary>
        /// Ingredient items and classes of listed, not yet known recipes that the player has not
        /// encountered. An entry leaving these sets tells EncounterItem that some recipe may now be
        /// learnable.
        /// </summary>
        private HashSet<ItemPrototype> _unknownIngredientItems;
        private TagSet _unknownIngredientClasses;

        public Player Player { get { return _player; } }
        public IEnumerable<Recipe> KnownRecipes { get { return _knownRecipes; } }

        /// <summary>
        /// Ranks recipes by recency: with history [A, B, C], C gives 0 and A gives 2. Recipes never
        /// crafted get int.MaxValue, so they sort after all crafted ones.
        /// </summary>
        public int GetCraftingHistoryPosition(Recipe recipe)
        {
            var idx = _craftingHistory.IndexOf(recipe);
            return idx < 0 ? int.MaxValue : _craftingHistory.Count - 1 - idx;
        }

        /// <summary>
        /// Returns the field itself; the last element is the most recently crafted.
        /// </summary>
        public List<Recipe> GetCraftingHistory()
        {
            return _craftingHistory;
        }

        public bool KnowsKeyEntity(EntityPrototype entity)
        {
            return _knownKeyEntities.Contains(entity);
        }

        public bool KnowsRecipe(Recipe recipe)
        {
            return _knownRecipes.Contains(recipe);
        }

        //called when player learns a recipe by crafting it although he did not yet know it
        public void OnRecipeCrafted(Recipe recipe)
        {
            if(!recipe.LearnIfAllIngredientsWereEncountered && !_knownRecipes.Contains(recipe))
            {
                //the player has found the recipe (or the host has created the object of a recipe because the player is missing one of the ingredients and asked him about it)
                WuLearnRecipe.Fire(Player, recipe);
            }
        }

        /// <summary>
        /// Remove then Add moves an already present recipe to the end, so each recipe appears at
        /// most once and the end stays the latest.
        /// </summary>
        public void UpdateCraftingHistory(Recipe recipe)
        {
            _craftingHistory.Remove(recipe);
            _craftingHistory.Add(recipe);
        }

        /// <summary>
        /// Leaves _encounteredItems and the derived class and ingredient sets unset;
        /// InitializeHostData or DeserializeFromBinary creates them.
        /// </summary>
        public PlayerKnowhow()
        {
            _knownKeyEntities = new HashSet<EntityPrototype>();
            _knownRecipes = new HashSet<Recipe>();
            _craftingHistory = new List<Recipe>();
        }

        public PlayerKnowhow(Player player) : this()
        {
            AssignCharacter(player);
            InitializeHostData();
        }

        public void AssignCharacter(Player player)
        {
            _player = player;
        }

		/// <summary>
		/// Rebuilds the derived sets from the saved encountered items, the player's inventory and
		/// the known recipes, so Player must be assigned first.
		/// </summary>
		public void InitializeHostData()
		{
			// Kept when DeserializeFromBinary has already filled it, unlike the derived sets
			// below, which are rebuilt on every call.
			if (_encounteredItems == null)
				_encounteredItems = new HashSet<ItemPrototype>();
			_encounteredClasses = DynamicTagSet.CreateEmpty();
			_unknownIngredientItems = new HashSet<ItemPrototype>();
			_unknownIngredientClasses = DynamicTagSet.CreateEmpty();
			// These items are already in the set, so forceEncounterClasses is needed to mark their
			// classes again in the fresh _encounteredClasses.
			foreach (ItemPrototype i in _encounteredItems)
				EncounterItem(i, true);
			foreach (Item i in Player.Inventory.AllItems)
				EncounterItem(i.Prototype, true);
			foreach (Recipe recipe in _knownRecipes)
				TryDiscoverKeyEntity((recipe.EntityProduct ?? recipe.ItemProduct.Item.EntityPrototype));
			// Records every not yet encountered ingredient of each listed recipe the player does
			// not know; an item group contributes all of its members.
			foreach (Recipe allRecipe in g.DB.Recipes)
			{
				if (allRecipe.Unlisted || _knownRecipes.Contains(allRecipe))
					continue;
				foreach (Recipe.Ingredient ingredient in allRecipe.Ingredients)
				{
					switch (ingredient.Type)
					{
						case Recipe.IngredientType.OBJECT_CLASS:
							if (!_encounteredClasses.m_Types[ingredient.Class.Value])
								_unknownIngredientClasses.m_Types[ingredient.Class.Value] = true;
							break;
						case Recipe.IngredientType.ITEM_PROTOTYPE:
							if (!_encounteredItems.Contains(ingredient.Item))
								_unknownIngredientItems.Add(ingredient.Item);
							break;
						case Recipe.IngredientType.ITEM_GROUP:
							foreach (ItemPrototype item in ingredient.Group.ItemMembers)
							{
								if (!_encounteredItems.Contains(item))
									_unknownIngredientItems.Add(item);
							}
							break;
					}
				}
			}
			DiscoverAllEligibleRecipes();
		}

		public void OnAddToWorld()
		{
			// Must be paired with OnRemoveFromWorld, or the handler stays registered for this
			// instance.
			WorldUpdateSubscription.Subscribe<WuInventoryAdd>(OnInventoryItemAdded);
		}

		public void OnRemoveFromWorld()
		{
			WorldUpdateSubscription.Unsubscribe<WuInventoryAdd>(OnInventoryItemAdded);
		}

		/// <summary>
		/// Returns true when the item, or one of its classes, was an awaited ingredient, which is
		/// when a recipe may have become learnable.
		/// </summary>
		bool EncounterItem(ItemPrototype proto, bool forceEncounterClasses = false)
		{
			if (_encounteredItems.Add(proto) || forceEncounterClasses)
			{
				TryDiscoverKeyEntity((proto.EntityPrototype));


				bool foundNew = false;
				foreach (Tag tag in proto.Class.Members)
				{
					foundNew |= EncounterClass(tag);
				}
				// The non-short-circuit | makes Remove run even when foundNew is already true.
				return _unknownIngredientItems.Remove(proto) | foundNew;
			}
            return false;
        }

		/// <summary>
		/// Sets are compared ignoring order, crafting history in order, and the class bitsets index
		/// by index up to this instance's Count.
		/// </summary>
		public bool Matches(PlayerKnowhow other)
		{
			if (!EqualUtil.Set(_knownRecipes, other._knownRecipes))
				return false;
			if (!EqualUtil.Set(_knownKeyEntities, other._knownKeyEntities))
				return false;
			if (!EqualUtil.Set(_encounteredItems, other._encounteredItems))
				return false;
			if (!EqualUtil.List(_craftingHistory, other._craftingHistory))
				return false;
			for (int i = 0; i < _encounteredClasses.Count; i++)
			{
				if (_encounteredClasses.m_Types[i] != other._encounteredClasses.m_Types[i])
					return false;
			}
			for (int i = 0; i < _unknownIngredientClasses.Count; i++)
			{
				if (_unknownIngredientClasses.m_Types[i] != other._unknownIngredientClasses.m_Types[i])
					return false;
			}
			if (!EqualUtil.Set(_unknownIngredientItems, other._unknownIngredientItems))
				return false;
			return true;
		}

		/// <summary>
		/// Layout is encountered items (skipped for multiplayer replication), then known recipes,
		/// key entities and crafting history, each as an int count followed by int IDs.
		/// DeserializeFromBinary must read in the same order.
		/// </summary>
		public void SerializeToBinary(BinarySerializer bu, ObjectWriteContext ctx)
		{
			if (!ctx.IsMpReplicate)
			{
				bu.Write(_encounteredItems.Count);
				foreach (ItemPrototype encounteredItem in _encounteredItems)
				{
					bu.Write((int) encounteredItem.ID);
				}
			}

			bu.Write(_knownRecipes.Count);
			foreach (Recipe recipe in _knownRecipes)
			{
				bu.Write((int) recipe.ID);
			}

			bu.Write(_knownKeyEntities.Count);
			foreach (EntityPrototype ktEntity in _knownKeyEntities)
			{
				bu.Write((int) ktEntity.ID);
			}
			bu.Write(_craftingHistory.Count);
			foreach (Recipe recipe in _craftingHistory)
			{
				bu.Write((int) recipe.ID);
			}
		}

		/// <summary>
		/// Reads what SerializeToBinary wrote; definitions no longer in the database are skipped.
		/// </summary>
		public void DeserializeFromBinary(BinaryDeserializer bu, ObjectReadContext context, int formatVersion)
		{
			var db = g.DB;
			if (!context.IsMpReplicate)
			{
				_encounteredItems = new HashSet<ItemPrototype>();
				// The count and every ID are still read when a lookup fails, which keeps the
				// stream aligned for the next section.
				for (int i = bu.ReadInt(); i > 0; i--)
				{
					var item = db.GetItem(new AssetID(bu.ReadInt()));
					if (item != null)
						_encounteredItems.Add(item);
				}
			}

			// Clears rather than replaces, so the existing set instances stay in place.
			// Encountered items are left alone on replication because the writer omitted them.
			_knownRecipes.Clear();
			for (int i = bu.ReadInt(); i > 0; i--)
			{
				var recipe = db.GetRecipe(new AssetID(bu.ReadInt()));
				if (recipe != null)
					_knownRecipes.Add(recipe);
			}

			_knownKeyEntities.Clear();
			for (int i = bu.ReadInt(); i > 0; i--)
			{
				var entity = db.GetEntity(new AssetID(bu.ReadInt()));
				if (entity != null)
					_knownKeyEntities.Add(entity);
			}

			_craftingHistory.Clear();
			for (int i = bu.ReadInt(); i > 0; i--)
			{
				var recipe = db.GetRecipe(new AssetID(bu.ReadInt()));
				if (recipe != null)
					_craftingHistory.Add(recipe);
			}
		}

		internal void TryDiscoverKeyEntity(EntityPrototype proto)
		{
			// Only entities whose class contains the KeyItem tag are recorded; others are ignored.
			if (proto.Class.Contains(KnownTags.KeyItem))
			{
				_knownKeyEntities.Add(proto);
			}
		}

		internal bool InternalAddRecipe(Recipe recipe)
		{
			var added = _knownRecipes.Add(recipe);
			// The key entity comes from the entity product, or else from the item product's entity
			// prototype.
			TryDiscoverKeyEntity(recipe.EntityProduct ?? (recipe.ItemProduct.Item.EntityPrototype));
			return added;
		}

		void OnInventoryItemAdded(WuInventoryAdd wia)
		{
			// Only additions to this player's own inventory count.
			if (wia._entityId == Player.Uid)
			{
				TryDiscoverKeyEntity(wia.AddedItem.Prototype.EntityPrototype);
				// Key entities are recorded on every peer, but encountering and recipe discovery
				// run only on the master, and only when EncounterItem reports something new.
				if (g.IsMaster && EncounterItem(wia.AddedItem.Prototype))
					DiscoverAllEligibleRecipes();
			}
		}

		void DiscoverRecipe(Recipe recipe, bool learnWorkstationRecipes)
		{
			DiscoverRecipe(recipe, learnWorkstationRecipes, new HashSet<Recipe>());
		}

		/// <summary>
		/// visited stops recursion through workstation recipes that lead back to each other, so
		/// each recipe fires WuLearnRecipe at most once per call chain.
		/// </summary>
		void DiscoverRecipe(Recipe recipe, bool learnWorkstationRecipes, HashSet<Recipe> visited)
		{
			if (!visited.Add(recipe))
				return;
			WuLearnRecipe.Fire(Player, recipe);
			if (learnWorkstationRecipes && recipe.Workstations != null)
			{
				foreach (var wp in recipe.Workstations)
				{
					foreach (var r in wp.Workstation.RecipesToLearnIfEncounteredRecipeUsingThisWorkstation)
						DiscoverRecipe(r, learnWorkstationRecipes, visited);
				}
			}
		}

		/// <summary>
		/// Walks from the class up through its parents, marking each one as encountered, and stops
		/// at the first class already marked, since its ancestors were marked along with it.
		/// Returns true if any class on the walk was an awaited ingredient class.
		/// </summary>
		bool EncounterClass(Tag clazz)
		{
			var foundNew = false;
			do
			{
				var i = clazz.Value;
				if (!_encounteredClasses.m_Types[i])
				{
					if (_unknownIngredientClasses.m_Types[i])
					{
						_unknownIngredientClasses.m_Types[i] = false;
						foundNew = true;
					}
					_encounteredClasses.m_Types[i] = true;
					clazz = clazz.Parent;
				}
				else
					clazz = Tag.Invalid;
			} while (clazz.IsValid);
			return foundNew;
		}

		void DiscoverAllEligibleRecipes()
		{
			foreach (Recipe recipe in g.DB.Recipes)
			{
				// Only recipes flagged to be learned from ingredients qualify here;
				// OnRecipeCrafted handles the others.
				if (recipe.LearnIfAllIngredientsWereEncountered && !_knownRecipes.Contains(recipe) && AreIngredientsDiscovered(recipe))
				{
					DiscoverRecipe(recipe, true);
				}
			}
		}

		bool IsKnownItem(ItemPrototype proto)
		{
			return _encounteredItems.Contains(proto);
		}

		/// <summary>
		/// A class ingredient needs its class encountered, an item ingredient needs that exact
		/// item, and a group ingredient needs any one member. An empty ingredient list counts as
		/// discovered.
		/// </summary>
		bool AreIngredientsDiscovered(Recipe recipe)
		{
			for (int i = 0; i < recipe.Ingredients.Length; i++)
			{
				Recipe.Ingredient ingredient = recipe.Ingredients[i];
				switch (ingredient.Type)
				{
					case Recipe.IngredientType.OBJECT_CLASS:
						if (!_encounteredClasses.Contains(ingredient.Class))
							return false;
						break;
					case Recipe.IngredientType.ITEM_PROTOTYPE:
						if (!IsKnownItem(ingredient.Item))
							return false;
						break;
					case Recipe.IngredientType.ITEM_GROUP:
					{
						bool anyKnown = false;
						foreach (ItemPrototype item in ingredient.Group.ItemMembers)
						{
							if (IsKnownItem(item))
							{
								anyKnown = true;
								break;
							}
						}
						if (!anyKnown)
							return false;
						break;
					}
				}
			}
			return true;
		}
	}
}
