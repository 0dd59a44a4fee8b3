/*
 * Holds one achievement's data as parsed by AchievementManager and derives its reward kind from
 * the reward fields. Unlocked starts from the stored flag and is set by AchievementManager when
 * the achievement is granted.
 */
using UnityEngine;

namespace IP
{
	public class Achievement
	{
		public enum AchievementType
		{
			POINT,
			CREDITS,
			POWERUP,
			CAR
		}

		public Achievement (string key, string title, string description, string image, int points, string url, bool secret, int credits, int powerup, int car, string cat)
		{
			this.Key = key;
			Title = title;
			Description = description;
			Image = image;
			Points = points;
			Url = url;
			Secret = secret;
			Credits = credits;
			Powerup = powerup;
			Car = car;
			Category = cat;
			Unlocked = AchievementManager.isAchievementUnlocked(Key);
		}

		/// <summary>
		/// Precedence is credits, then powerup, then car, with -1 meaning no powerup or no car. For
		/// example, Credits 100 with Car 3 reports CREDITS, and 0 credits with both set to -1
		/// reports POINT.
		/// </summary>
		public AchievementType Type{
			
			get{
				
				if(Credits > 0){
					
					return AchievementType.CREDITS;
				}
				
				if(Powerup != -1){
					
					return AchievementType.POWERUP;
				}
				
				if(Car != -1){
					
					return AchievementType.CAR;
				}
				
				return AchievementType.POINT;
				
			}
			
		}

		public string Title { get; private set; }

		public string Description { get; private set; }

		public string Image { get; private set; }

		public int Points { get; private set; }
		
		public string Url { get; private set; }
		
		public bool Secret { get; private set; }

		public string Key { get; private set; }
		
		public string Name { get; private set; }
		
		public int Credits { get; private set; }
		
		public int Powerup { get; private set; }
		
		/// <summary>
		/// Stays at its default until AchievementManager picks a type when a POWERUP achievement
		/// unlocks.
		/// </summary>
		public IPowerUp.powerUpType PowerupType { get; set; }
		
		public int Car { get; private set; }
		
		public string Category{ get; private set; }
	
		public bool Unlocked { get; set; }
	}
}
