/*
 * Helpers for the three-score arrays used by Decoder and MertTrainer: element-wise sum and average
 * across runs, and a printout as percentages.
 */
using System;

namespace Rentetia.PhraZ.PhraZDecoder
{
	public class Misc
	{
		/// <summary>
		/// Adds a2 into a1 over a1's length, so a2 must be at least as long.
		/// </summary>
		public static void AddTo(double[] a1, double[] a2)
		{
			for (int i = 0; i < a1.Length; i++ ) a1[i] += a2[i];
		}

		public static void Average(double[] a1, int n)
		{
			for (int i = 0; i < a1.Length; i++) a1[i] /= n;
		}

		/// <summary>
		/// The header lines go to standard error and the numbers to standard output.
		/// </summary>
		public static void ShowEvaluation(double[] score)
		{
			Console.Error.WriteLine("--------------------------------------------");
			Console.Error.WriteLine("Metric: BLEU-IBM  BLEU-NIST BLEU-SBP");
			Console.WriteLine("        {0:F2}     {1:F2}     {2:F2}", score[0] * 100, score[1] * 100, score[2] * 100);
			Console.Error.WriteLine("--------------------------------------------");
		}
	}
}
