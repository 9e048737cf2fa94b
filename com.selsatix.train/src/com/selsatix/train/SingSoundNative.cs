/*
 * Holds an empty class with no fields or methods.
 */
using UnityEngine;

namespace com.selsatix.train {
	public class SingSoundNative
	{
	} 
}
