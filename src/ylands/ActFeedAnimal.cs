/*
 * Feeds the targeted animal with the held item. It turns the animal toward the player, starts the
 * feed animation on both, registers animation-event handlers, and sends a domestication change
 * sized by the treat table or the species' base value. On "FeedAnimEnd", the player's handler
 * clears the feed flag and, on the master only, hands the active item to the focused animal. The
 * animal's handler lowers aggressivity and hunger and pauses its AI for 10 seconds. Each handler
 * unsubscribes itself, so it runs once per feeding.
 */
using UnityEngine;
using ylands.gui;

namespace ylands {
    /**
     * Feeding now happens on selected animal not magnetized
     */
	[AlternateTypeNames(new string[] { "FeedAction" })]
	public class ActFeedAnimal : YAction {
		
		public ActFeedAnimal () {

		}

		// Runs on the animal's first animation event after feeding starts, whatever its name.
		// Hunger drops by 50 and aggressivity drops by the prototype's food modifier.
		private static System.Action<Unit, string> OnEatingAnimlAnimationEnd = (Unit animalUnit, string eventName) =>
		{
			Animal animalTemp = animalUnit as Animal;
			animalTemp.OnAnimationEvent -= OnEatingAnimlAnimationEnd;
			animalTemp.ModifyAggressivity(-animalTemp.Prototype.Behaviour.Aggressivity.FoodAggressivityModifier);
			animalTemp.ModifyHunger (-50);
			animalTemp.DisableAIForSeconds (true, 10.0f);
			if (animalTemp.Script) 
			{
				animalTemp.Script.Animation.m_Animator.SetBool(AnimatorNameHash.Feed, false);
			}
		};
		
		private static System.Action<Unit, string> OnFeedPetAnimationEnd = (Unit playerUnit , string eventName) =>
		{
			if (eventName == "FeedAnimEnd") 
			{
				ylands.Player player = playerUnit as ylands.Player;
				player.OnAnimationEvent -= OnFeedPetAnimationEnd;
				player.Script.Animations.SetBoolParam("Feed", false);

				// The animal is read from the player focus when the event fires, not from the
				// execution target.
				ylands.Entity focusenity = CSingleton<CPlayerFocus>.Instance.Focus.Entity;
				Animal animal = focusenity as Animal;
				
				if ( animal != null && ylands.g.IsMaster) 
				{
					WuMagnetizeLootedObject.Fire_ActiveItem(player.ActiveItem, animal, player);
				}
			}
		};

		public override void ChangeWorldState(ActionExecution ae) 
		{
			ylands.Animal animal = ae.Target.Entity as ylands.Animal;
			ylands.Player player = ae.Player;
			
			// The angle is below 30 degrees when both face roughly the same way, so the animal has
			// its back to the player. Only in that case is it turned to look at the player.
			if(Vector3.Angle(player.Transform.transform.forward, animal.Transform.transform.forward) < 30.0f)
			{
				animal.Orientate(Quaternion.LookRotation(player.Position - animal.Position));
			}
			
            // OnMagnetizeObjectEnd detaches itself on its first call and refreshes the active
            // item's visual.
            player.Callbacks.OnMagnetizeObjectEnd += OnMagnetizeObjectEnd;

            AnimalPrototype prototype = animal.Prototype;
   			
            {
		        //FEEDING ANIMAL DONE IN USUAL WAY - NOW EVERYBODY

		        animal.DisableAI = true;
				animal.Script.Animation.m_Animator.SetBool(AnimatorNameHash.Feed, true);

				animal.OnAnimationEvent += OnEatingAnimlAnimationEnd;

                player.Script.Animations.SetBoolParam("Feed", true);
                player.OnAnimationEvent += OnFeedPetAnimationEnd;
				
				int amount;
				// Items in the treat table use their own amount. Any other accepted food uses the
				// species' base modifier.
				if (!prototype.DomesticationTreats.TryGetValue(player.ActiveItem.Prototype, out amount))
                {
					amount = prototype.Behaviour.Domestication.BaseFoodDomesticationModifier;
				}
				
				WuHorseSetDomesticationLevel.Fire(animal, player, amount);
            }
		}

        private void OnMagnetizeObjectEnd(Player player)
        {
            player.Callbacks.OnMagnetizeObjectEnd -= OnMagnetizeObjectEnd;
			player._UpdateActiveItemVisual();
		}

		private static System.Collections.IEnumerator Wait(float waitTime) {
			yield return new WaitForSeconds(waitTime);
		}

		public override bool ShouldOfferAsAction(Player player, ActionTarget target) {
			return base.ShouldOfferAsAction(player, target) && CanPerform(player, target) == ec.SUCCESS;
		}
		
		// Checks run in this order: an item is held; the player is not flying or swimming; the
		// animal is not mounted or already feeding; the item is a treat or in an edible class; and
		// the animal is neither asleep nor in FuriousAttack.
		public override int CanPerform(Player player, ActionTarget target) {
			if (player.ActiveItem == null) {
				return ec.GENERIC_ERROR;
			}
			
			if ( player.Motion.Type == MotionType.FLY || player.Motion.Type == MotionType.SWIM) 
			{
				return ec.GENERIC_ERROR;
			}

			ylands.Animal animal = target.Entity as ylands.Animal;
			if (animal.IsMounted() ) 
			{
				return ec.GENERIC_ERROR;
			}
			
			if (animal.Script.Animation.m_Animator.GetBool(AnimatorNameHash.Feed) == true) 
			{
				return ec.GENERIC_ERROR;
			}
			
            if (! (animal.Prototype.DomesticationTreats.ContainsKey(player.ActiveItem.Prototype) ||
                animal.Prototype.EdibleClasses.Contains(player.ActiveItem.Prototype.Class))) {
                return ec.GENERIC_ERROR;
            }
			
			//Cant feed sleeping animals
			if (animal.Behaviour.CurrentStateID == YFSM.States.Sleep) 
			{
				return ec.GENERIC_ERROR;
			}

			//Cant feed breath attack animals		
			if (animal.Behaviour.CurrentStateID == YFSM.States.FuriousAttack) 
			{ 
				return ec.GENERIC_ERROR;
			}
			
			return ec.SUCCESS;
		}
		
		public override ActionTargetFlags AllowedTargets {
			get {
				return ActionTargetFlags.ENTITY;
			}
		}
	}
}
