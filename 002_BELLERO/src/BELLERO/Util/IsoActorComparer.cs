using System.Collections.Generic;
using org.flixel;
using System;

namespace BELLERO.Util
{
	/// <summary>
	/// A comparer class that helps for isogram drawing, compare two FlxObject
	/// </summary>
	public class IsoActorComparer : IComparer<FlxObject>
	{
		public int Compare(FlxObject x, FlxObject y)
		{
			int result = 0;
			if(x != null && y != null)
			{
				if(!x.Equals(y))
				{
					Actor xActor = x as Actor;
					Actor yActor = y as Actor;

					// sort by height and left coordinates when possible
					float deltaX = yActor.getLeftRounded() - xActor.getLeftRounded();
					float deltaY = yActor.getTopRounded() - xActor.getTopRounded();
					
					// The top coordinate decides first, then left, then material, so equal
					// positions still sort in a stable layer order.
					if(deltaY != 0)
					{
						result = deltaY > 0 ? 1 : -1 ;
					}
					else if(deltaX != 0)
					{
						result = deltaX > 0 ? 1 : -1 ;
					}
					else
					{
						result = yActor.Material - xActor.Material;
					}
				}
				else
				{
					result = 0;
				}
			}
			else if(x == null && y == null)
			{
				result = 0;
			}
			else if(x != null)
			{
				result = 1;
			}
			else
			{
				result = -1;
			}

			return result ;
		}
	}
    
    }
