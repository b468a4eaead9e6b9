/*
 * Caches, per account id, which known properties the service reports and which unlisted recipes
 * and entities they unlock, and uses that cache to override catalog access rules. Data flows from
 * AccountPropertyApi.ListPublicProperties through UpdateAccountProperties into
 * AccountProperties.Update, which matches keys against a fixed definition table and applies each
 * new one once. Redeeming a code first ensures the local account has been fetched, then calls the
 * API with retries for a missing profile or a rejected token, refetches, and reports the property
 * that appeared. Scene hooks prefetch the local account, drop other accounts when the game scene
 * starts, and on the master teach players their unlocked recipes when they gain control.
 */
using System.Collections.Generic;
using System.Linq;
using Base.GarleVex;
using UnityEngine;
using ylands.gui;
using ylands.mp;

namespace ylands
{
    public class AccountPropertyManager
    {
        #region Vars

        /// <summary>
        /// Same object as the local account's entry in _account2Properties. It is set only when
        /// GetAccountProperties creates that entry, and is read by ShowUnlistedDefinition.
        /// </summary>
        private AccountProperties _localProperties;

        /// <summary>
        /// Keyed by account id. GetAccountProperties creates entries lazily, and
        /// OnYlandsSceneStartup removes all but the local one.
        /// </summary>
        private Dictionary<string, AccountProperties> _account2Properties = new Dictionary<string, AccountProperties>();

        #endregion


        #region Types
        /// <summary>
        /// Accumulated state for one account: the definitions applied so far and the union of the
        /// recipes and entities they unlock.
        /// </summary>
        private class AccountProperties
        {
            /// <summary>
            /// Already attempted to refresh properties
            /// </summary>
            public int nTimesUpdated = 0;

            public List<PropertyDefinition> Properties = new List<PropertyDefinition>();

            public HashSet<Recipe> UnlistedRecipeAccess = new HashSet<Recipe>();
            public HashSet<EntityPrototype> UnlistedEntityAccess = new HashSet<EntityPrototype>();

            public void Update(AccountPropertyApi.AccountProperty[] newItems)
            {
                ++nTimesUpdated;
                // Properties are only ever added, so a response no longer than the applied list is
                // ignored. With 2 applied and 2 listed, it returns even if the keys differ; an
                // empty list returns immediately.
                if (newItems.Length <= Properties.Count)
                    return;

                // Find and apply new properties.

                foreach (var newItem in newItems)
                {
                    // Linear search of the fixed table. Keys missing from the table are logged and
                    // skipped, so Properties can stay shorter than the list and later responses
                    // are then processed again.
                    var prop = ArrayUtility.Find(_knownPropertyDefinitions, x => x.Key == newItem.Key, null);
                    if (prop != null)
                    {
                        // Prevents applying the same definition twice when a later refresh lists
                        // it again.
                        if (!Properties.Contains(prop))
                        {
                            prop.ApplyPropertyEffect(this);
                            Properties.Add(prop);
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogErrorFormat("unknown swag: {0}", newItem.Key);
                    }
                }
            }
        }

        /// <summary>
        /// Matched to listing entries by Key. The base effect does nothing and the base name and
        /// visual are empty defaults; subclasses supply real ones.
        /// </summary>
        private class PropertyDefinition : IAccountPropertyDescriptor
        {
            public string Key;

            /// <summary>
            /// Apply global effect thet is tied to person.
            /// </summary>
            public virtual void ApplyPropertyEffect(AccountProperties acount) { }

            public virtual string GetLocalizedName()
            {
                return string.Empty;
            }

            public virtual PrefabReference GetVisual()
            {
                return default(PrefabReference);
            }
        }

        /// <summary>
        /// Definition that unlocks one recipe and one entity, each given by asset id.
        /// </summary>
        private class PaxE17PromoItem : PropertyDefinition
        {
            public AssetID Recipe;
            public AssetID Entity;

            public override void ApplyPropertyEffect(AccountProperties account)
            {
                // Both targets are HashSets, so a recipe or entity unlocked by several properties
                // is stored once.
                account.UnlistedRecipeAccess.Add(g.DB.GetRecipe(Recipe));
                account.UnlistedEntityAccess.Add(g.DB.GetEntity(Entity));
            }

            public override string GetLocalizedName()
            {
                return g.DB.GetEntity(Entity).NameTr;
            }

            public override PrefabReference GetVisual()
            {
                // The entity's first world prefab serves as the visual.
                return g.DB.GetEntity(Entity).WorldPrefabs[0];
            }
        }


        /// <summary>
        /// Lookup table for listing keys; a listed key must equal one of these Key strings exactly
        /// to have any effect.
        /// </summary>
        private static readonly PropertyDefinition[] _knownPropertyDefinitions = new[]
        {
            new PaxE17PromoItem{ Key = "1", Entity = new AssetID(4419), Recipe = new AssetID(1433) },
            new PaxE17PromoItem{ Key = "2", Entity = new AssetID(4420), Recipe = new AssetID(1434) },
            new PaxE17PromoItem{ Key = "3", Entity = new AssetID(4421), Recipe = new AssetID(1435) },
        };

        #endregion


        #region API

        /// <summary>
        /// Created with the class; the private constructor keeps it the only instance.
        /// </summary>
        public static readonly AccountPropertyManager Instance = new AccountPropertyManager();

        private AccountPropertyManager() {}


        /// <summary>
        /// onDone gets Failed and null when there is no local account id. Otherwise it gets the
        /// final result and, on Success, the definition the redeem added.
        /// </summary>
        public void RedeemCode(string code, System.Action<AccountPropertyApi.ApiCallResult, IAccountPropertyDescriptor> onDone)
        {
            var localAccountId = GetLocalAccountId();
            if (localAccountId == null)
            {
                UnityEngine.Debug.LogError("Local account id is uninitialized");
                onDone(new AccountPropertyApi.ApiCallResult { Error = AccountPropertyApi.ErrorCode.Failed }, null);
                return;
            }

            var properties = GetAccountProperties(localAccountId);

            System.Action doRedeemCode = () =>
            {
                // Snapshot taken before redeeming, so the new property can be found by difference
                // after the refetch.
                var propertiesBeforeRedeem = properties.Properties.ToArray();

                // Retries limit how often profile creation or a token refresh is followed by
                // another redeem attempt.
                RedeemCode(code, 2, error =>
                {
                    IAccountPropertyDescriptor newProperty = null;
                    if (error.Error == AccountPropertyApi.ErrorCode.Success)
                    {
                        // The first current entry absent from the snapshot. A code that only
                        // grants an already applied property yields null and is reported as
                        // Failed.
                        newProperty = properties.Properties.Find(x => System.Array.IndexOf(propertiesBeforeRedeem, x) < 0);
                        if (newProperty == null)
                        {
                            UnityEngine.Debug.LogError("expected new property");
                            error.Error = AccountPropertyApi.ErrorCode.Failed;
                        }
                    }
                    onDone(error, newProperty);
                });
            };

            // A first fetch runs before redeeming; otherwise the snapshot would be empty and every
            // existing property would look new.
            if (properties.nTimesUpdated == 0)
            {
                UpdateAccountProperties(localAccountId, error =>
                {
                    // nTimesUpdated rises only when the listing returned Success or
                    // ProfileNotFound. On any other error the redeem is not attempted and that
                    // error is passed on.
                    if (properties.nTimesUpdated > 0)
                        doRedeemCode();
                    else
                        onDone(error, null);
                });
            }
            else
            {
                doRedeemCode();
            }
        }


        /// <summary>
        /// Reads the cache only, with no request. An unknown id gets an empty entry created and
        /// yields an empty array.
        /// </summary>
        public IAccountPropertyDescriptor[] GetCachedAccountProperties(string accountId)
        {
            return GetAccountProperties(accountId)
                            .Properties
                            .Cast<IAccountPropertyDescriptor>()
                            .ToArray();
        }

        public void GetAccountProperties(string accountId, System.Action<AccountPropertyApi.ApiCallResult, IAccountPropertyDescriptor[]> onDone, bool forceRefresh)
        {
            if (accountId == null)
            {
                UnityEngine.Debug.LogError("Querying properties of null account");
                onDone(new AccountPropertyApi.ApiCallResult { Error = AccountPropertyApi.ErrorCode.Failed }, EmptyArray<IAccountPropertyDescriptor>.Instance);
                return;
            }

            var properties = GetAccountProperties(accountId);
            // Refetches when never fetched or when forced. The callback then gets whatever the
            // cache holds, which after a failed request is the previous content.
            if (properties.nTimesUpdated == 0 || forceRefresh)
            {
                UpdateAccountProperties(accountId, error =>
                {
                    onDone(error, 
                            properties.Properties
                            .Cast<IAccountPropertyDescriptor>()
                            .ToArray());
                });
            }
            else
            {
                onDone(new AccountPropertyApi.ApiCallResult { Error = AccountPropertyApi.ErrorCode.Success }, 
                            properties.Properties
                            .Cast<IAccountPropertyDescriptor>()
                            .ToArray());
            }    
        }


        #endregion

        #region Game callbacks

        [AutoInvokeMethod(AutoInvocationPoint.StarterScene)]
        private static void OnStarterSceneStartup()
        {
            // Starts fetching the local account once, without waiting; the result only fills the
            // cache.
            if(Instance.GetAccountProperties(GetLocalAccountId()).nTimesUpdated == 0)
            {
                Instance.UpdateAccountProperties(GetLocalAccountId(), _ => { }); //prefetch properties
            }
        }

        [AutoInvokeMethod(AutoInvocationPoint.Game)]
        public static void OnYlandsSceneStartup()
        {
            var _this = Instance;

            // Clear other accounts.

            foreach (var acid in _this._account2Properties.Keys.ToArray())
            {
                if (acid != GetLocalAccountId())
                    _this._account2Properties.Remove(acid);
            }

            if(_this.GetAccountProperties(GetLocalAccountId()).nTimesUpdated == 0)
            {
                _this.UpdateAccountProperties(GetLocalAccountId(), _ => { }); //prefetch properties
            }

            // The definition-tool override is installed on every peer; only the entity access rule
            // below depends on being master.
            CatalogEntryLibrary.ShowUnlistedDefinition = _this.ShowUnlistedDefinition;

            // Only the master grants per-player unlisted access and teaches recipes on control
            // gain; other peers deny unlisted entity access outright.
            if (g.IsMaster)
            {
                CatalogAccess.CanAccessUnlistedEnity = _this.HasUnlistedEntityAccess;
                Server.Instance.OnPlayerControlGained += _this.OnPlayerControlGained;
            }
            else
            {
                CatalogAccess.CanAccessUnlistedEnity = (x,y) => false;
            }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// retries drops by one per profile creation or token refresh, so starting from 2 gives at
        /// most three redeem calls. Example: ProfileNotFound, then Unauthorized, then
        /// ProfileNotFound again reports the last error.
        /// </summary>
        private void RedeemCode(string code, int retries, System.Action<AccountPropertyApi.ApiCallResult> onDone)
        {
            AccountPropertyApi.RedeemCode(code, error =>
            {
                if (error.Error == AccountPropertyApi.ErrorCode.Success)
                {
                    // On success the account is refetched so the new property is cached before
                    // onDone. The reported result is then the listing's result, not the redeem's.
                    UpdateAccountProperties(Account.Instance.Id, onDone);
                }
                else if (error.Error == AccountPropertyApi.ErrorCode.ProfileNotFound && retries > 0)
                {
                    AccountPropertyApi.CreateProfile(error1 =>
                    {
                        if (error1.Error == AccountPropertyApi.ErrorCode.Success)
                            RedeemCode(code, retries - 1, onDone); //try redeem again
                        else
                            onDone(error1);
                    });
                }
                else if (error.Error == AccountPropertyApi.ErrorCode.Unauthorized && retries > 0)
                {
                    // If the refresh fails, the original Unauthorized result is reported rather
                    // than the refresh status.
                    ApplicationQuit.Instance.StartCoroutine(AccountClient.Instance.RefreshAccessTokenCoro(status =>
                    {
                        if (status == AccountClient.Status.Ok)
                            RedeemCode(code, retries - 1, onDone); //try redeem again
                        else
                            onDone(error);
                    }));
                }
                else
                {
                    onDone(error);
                }
            });
        }

        private static string GetLocalAccountId()
        {
            return Account.Instance.Id;
        }

        /// <summary>
        /// Creates and stores an empty entry on first request. If the id equals the local id at
        /// that moment, the entry is also kept in _localProperties.
        /// </summary>
        private AccountProperties GetAccountProperties(string accountId)
        {
            AccountProperties properties;
            if (!_account2Properties.TryGetValue(accountId, out properties))
            {
                _account2Properties[accountId] = properties = new AccountProperties();
                if(accountId == GetLocalAccountId())
                {
                    _localProperties = properties;
                }
            }
            return properties;
        }

        private void UpdateAccountProperties(string accountId, System.Action<AccountPropertyApi.ApiCallResult> onDone)
        {
            AccountPropertyApi.ListPublicProperties(accountId, (error, items) =>
            {
                // ProfileNotFound counts as a completed fetch with an empty list, so nTimesUpdated
                // rises and the account is not fetched again automatically. Other errors leave
                // both the cache and the counter untouched.
                if (error.Error == AccountPropertyApi.ErrorCode.Success || error.Error == AccountPropertyApi.ErrorCode.ProfileNotFound)
                {
                    GetAccountProperties(accountId).Update(items);
                }
                onDone(error);
            });
        }

        #endregion


        #region Override rules

        /// <summary>
        /// Overrule rule that prevents showing unlisted entities in definition tool.
        /// </summary>
        private bool ShowUnlistedDefinition(DataDefinition definition)
        {
            if (_localProperties == null) //queried before game startup
            {
                GetAccountProperties(GetLocalAccountId());
            }

            // Precondition: definition must be an EntityPrototype, otherwise the cast throws.
            return _localProperties.UnlistedEntityAccess.Contains((EntityPrototype)definition);
        }

        /// <summary>
        /// Overrule rule that prevents listed paxley users from using unlisted items that are set to unlisted in definition tool
        /// Also items with customized ScriptedRecipe can be accessed despite this rule (i.e. booster deployer).
        /// </summary>
        private bool HasUnlistedEntityAccess(Player player, EntityPrototype entity)
        {
            AccountProperties properties;
            // Looked up without creating an entry, so a player whose account was never fetched has
            // no unlisted access.
            if (_account2Properties.TryGetValue(player.SelrovelID, out properties))
            {
                if (properties.UnlistedEntityAccess.Contains(entity))
                    return true;
            }
            return false;
        }

        #endregion

        private void OnPlayerControlGained(ServerToClientConnection connection, Player character)
        {
            var properties = GetAccountProperties(connection.SelrovelId);

            // Checks, when it runs, that the connection still controls this character, since after
            // a fetch it can run much later. Only recipes the character does not already know are
            // fired.
            System.Action learnRecipes = () =>
            {
                // Obtained control of a new character. Make it learn all synchronized recipes.   

                if (connection.Player == character)
                {
                    var myknowhow = character.KnowHow;

                    foreach (var recipeId in properties.UnlistedRecipeAccess)
                    {
                        if (!myknowhow.KnowsRecipe(recipeId))
                        {
                            WuLearnRecipe.Fire(character, recipeId);
                        }
                    }
                }
            };

            // Fetches first if never fetched. Learning then runs whatever the fetch result was,
            // using the cache as it stands.
            if (properties.nTimesUpdated == 0)
            {
                UpdateAccountProperties(connection.SelrovelId, error =>
                {
                    learnRecipes();
                });
            }
            else
            {
                learnRecipes();
            }
        }
    }
}
