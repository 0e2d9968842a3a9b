/*
 * Grants the experience named by experienceID when entered, then passes at once.
 */
using UnityEngine;
using System.Runtime.Serialization;
using rpg.game;

namespace rpg.questsystem
{
	public class ExperienceNode: Node{

		public ExperienceNode(): base(1, 1){}
		public override string nodeType{get{return "experienceNode";}}

		#region Designer Fields

		[DataMember]
		public string experienceID{
			get;
			set;
		}

		#endregion;

		protected override bool OnEnter(){
			// With an empty experienceID nothing is granted, but the node still passes.
			if(!string.IsNullOrEmpty(experienceID)){
                QHEvents.SendM2M_QuestAddExperience(null, experienceID);
			}
			PassNode();
			return true;
		}
	}
}
