using System;

// Linear Congruential Generator
// Random number generator without using System.Random
public class DeterministicRandomGenerator 
{	
	public DeterministicRandomGenerator(int seed)
	{
		next = seed;
	}

	// returns float between [0.0, 1.0) or equal to zero
	public float RandGen()
	{
		// The state stays in 0 to 6074 for a seed in that range, so next × 106 cannot overflow
		// int. The sequence repeats within 6075 steps.
		next = (next * A + C) % M;
		return (next * 1.0f / M);
	}
	
	public float RandomRange(float a, float b)
	{
		// Swapping the bounds lets the caller pass them in either order.
		if (a > b)
		{
			float temp = a;
			a = b;
			b = temp;
		} 

		return a + ((b - a) * RandGen());
	}
	
	int next;
	int A = 106; // number should be greater than 0. Variable A should be relatively prime with M. 
	int C = 1283;
	int M = 6075; // modulus larger than the RSG(pseudo seed)
}
