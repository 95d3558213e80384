/*
 * Property attribute that tags a page member with one of four transition kinds, in or out for the
 * next or the previous direction; several may sit on one property.
 */
using System;

namespace Common.Wizard
{
	[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
	public class PageTransitionOverride : Attribute
	{
		public enum TransitionTypeEnum
		{
			FadeInNextPage  = 0,
			FadeInPrevPage  = 1,
			FadeOutNextPage = 2,
			FadeOutPrevPage = 3,
		}

		public TransitionTypeEnum TransitionType{ get; set;	}

		public PageTransitionOverride(TransitionTypeEnum type) 
		{ TransitionType = type; }	
	}
}
