/*
 * Rock-paper-scissors rules for combat. It maps an element to the one it counters and to the one
 * it is countered by, and picks a dominant element from three weights. It also turns the
 * attacker's and defender's weights into a signed bonus that scales with the config value
 * ConfigStore.GameConfig.combat. GetRpsBonus normalises and subtracts the weights. GetRpsScore
 * collapses the three differences into one signed score, weighting the mixed-sign case with
 * GetRpsCounterValue. A curvature formula then shapes that score into the final bonus. The
 * displayed-attack helpers choose which attack figure to show from the sign of that bonus.
 */
using UnityEngine;

public class Rps {
	public const int NONE = 0;
	public const int ROCK = 1;
	public const int PAPER = 2;
	public const int SCISSORS = 3;

	private static readonly float FUZZY_EQUAL_THRESHOLD = 0.95f;
	private static readonly float RPS_PRECISION = 10000.0F;

	public static int GetCountering(int element) {
		// Maps ROCK to SCISSORS, PAPER to ROCK and SCISSORS to PAPER, and NONE stays NONE.
		return element == NONE ? NONE : (element + 1) % 3 + 1;
	}

	public static int GetCountered(int element) {
		// Applying the map twice gives ROCK to PAPER, PAPER to SCISSORS and SCISSORS to ROCK.
		return GetCountering(GetCountering(element));
	}

	public static int GetStrength(float rock, float paper, float scissors) {
		rock = (rock > 0) ? rock : 0;
		paper = (paper > 0) ? paper : 0;
		scissors = (scissors > 0) ? scissors : 0;

		float max = Mathf.Max(rock, paper, scissors);
		// Returns NONE when every weight is about zero or all three are about equal.
		if (max < 0.0001f || (Mathf.Abs(rock - paper) < 0.0001f && Mathf.Abs(paper - scissors) < 0.0001f)) {
			return NONE;
		}
		float next = -1;
		float min = Mathf.Min(rock, paper, scissors);
		// The smallest weight is dropped. If the other two are within the 0.95 ratio, a fixed
		// element wins: paper when rock is smallest, scissors when paper is, and rock when
		// scissors is. For example, (0, 1, 0.97) gives PAPER, and (0, 0.5, 1) gives SCISSORS.
		if (min == rock) {
			float pairMax = Mathf.Max(paper, scissors);
			float pairMin = Mathf.Min(paper, scissors);
			next = (pairMin / pairMax < FUZZY_EQUAL_THRESHOLD) ? pairMax : paper;
		} else if (min == paper) {
			float pairMax = Mathf.Max(scissors, rock);
			float pairMin = Mathf.Min(scissors, rock);
			next = (pairMin / pairMax < FUZZY_EQUAL_THRESHOLD) ? pairMax : scissors;
		} else {
			float pairMax = Mathf.Max(rock, paper);
			float pairMin = Mathf.Min(rock, paper);
			next = (pairMin / pairMax < FUZZY_EQUAL_THRESHOLD) ? pairMax : rock;
		}

		// The chosen value is matched back in the order rock, paper, scissors, so equal weights
		// resolve to the earlier element.
		if (next == rock) {
			return ROCK;
		} else if (next == paper) {
			return PAPER;
		} else if (next == scissors) {
			return SCISSORS;
		} else {
			return NONE;
		}
	}

	public static int GetWeakness(float rock, float paper, float scissors) {
		return GetCountered(GetStrength(rock, paper, scissors));
	}

	public float rock;
	public float paper;
	public float scissors;

	public Rps(float rock, float paper, float scissors) {
		this.rock = rock;
		this.paper = paper;
		this.scissors = scissors;
	}

	private static float GetRpsCounterValue(float baseValue, bool countered) {
		// The efficiency is capped at 1, so a countered value never flips sign. With 0.5, a value
		// of 2 becomes 1 when countered and 3 otherwise.
		float counterScale = Mathf.Min(Singleton<ConfigStore>.Instance.GameConfig.combat.rpsCounterEfficiency, 1);
		if (countered) {
			return baseValue * (1 - counterScale);
		} else {
			return baseValue * (1 + counterScale);
		}
	}

	private static float GetRpsScore(float rock, float paper, float scissors) {
		// 'Normalizing' zero values.
		rock = (Mathf.Abs(rock) < 0.0001f) ? 0 : rock;
		paper = (Mathf.Abs(paper) < 0.0001f) ? 0 : paper;
		scissors = (Mathf.Abs(scissors) < 0.0001f) ? 0 : scissors;

		float rpsScore = 0;
		// When all three weights share a sign the score is simply their sum.
		if ((rock >= 0 && paper >= 0 && scissors >= 0) || (rock <= 0 && paper <= 0 && scissors <= 0)) {
			rpsScore = rock + paper + scissors;
		} else {
			float sign = 1;
			// When two weights are non-negative and one is negative, all signs are flipped, so
			// exactly one positive weight remains. The sign is restored at the end.
			if ((rock >= 0 && paper >= 0 && scissors < 0) || (paper >= 0 && scissors >= 0 && rock < 0) || (scissors >= 0 && rock >= 0 && paper < 0)) {
				sign = -1;
				rock *= -1;
				paper *= -1;
				scissors *= -1;
			}

			float high = 0;
			float countered = 0;
			float sum = 0;
			if (rock > 0) {
				high = rock;
				// The element after the high one in rock, paper, scissors order is scaled up and
				// the other is scaled down. Both are non-positive here.
				countered = GetRpsCounterValue(paper, false) + GetRpsCounterValue(scissors, true);
				sum = paper + scissors;
			} else if (paper > 0) {
				high = paper;
				countered = GetRpsCounterValue(scissors, false) + GetRpsCounterValue(rock, true);
				sum = scissors + rock;
			} else {
				high = scissors;
				countered = GetRpsCounterValue(rock, false) + GetRpsCounterValue(paper, true);
				sum = rock + paper;
			}

			rpsScore = high + countered;
			if (rpsScore < 0) {
				// For a negative score the counter scaling is partly undone. For example, with
				// efficiency 0.5, (1, -1, 0) gives countered -1.5, sum -1 and score -0.5, and -0.5
				// / 1.5 is about -0.333.
				rpsScore /= countered / sum;
			}
			rpsScore *= sign;
		}
		return rpsScore;
	}

	public static float GetRpsBonus(float attackerBasePower, float attackerRock, float attackerPaper, float attackerScissors, float defenderBasePower, float defenderRock, float defenderPaper, float defenderScissors) {
		GameConfig.CombatConfig c = Singleton<ConfigStore>.Instance.GameConfig.combat;
		float attackerTotalWeight = attackerRock + attackerPaper + attackerScissors;
		float defenderTotalWeight = defenderRock + defenderPaper + defenderScissors;
		if (attackerTotalWeight <= 0 && defenderTotalWeight <= 0) {
			return 0;
		}

		// Rounds each weight to four decimals. The totals above were taken before this rounding.
		attackerRock = Mathf.Round(attackerRock * RPS_PRECISION) / RPS_PRECISION;
		attackerPaper = Mathf.Round(attackerPaper * RPS_PRECISION) / RPS_PRECISION;
		attackerScissors = Mathf.Round(attackerScissors * RPS_PRECISION) / RPS_PRECISION;

		defenderRock = Mathf.Round(defenderRock * RPS_PRECISION) / RPS_PRECISION;
		defenderPaper = Mathf.Round(defenderPaper * RPS_PRECISION) / RPS_PRECISION;
		defenderScissors = Mathf.Round(defenderScissors * RPS_PRECISION) / RPS_PRECISION;

		// The differences are divided by the larger total, so each lies in roughly -1 to 1.
		float normalizer = 1 / Mathf.Max(attackerTotalWeight, defenderTotalWeight);
		float rock = (attackerRock - defenderRock) * normalizer;
		float paper = (attackerPaper - defenderPaper) * normalizer;
		float scissors = (attackerScissors - defenderScissors) * normalizer;

		float score = GetRpsScore(rock, paper, scissors);
		float scorePow = Mathf.Abs(score);
		// A curvature of 1 keeps the bonus linear, while smaller values lift small scores. For
		// example, with 0.5 a score of 0.5 scales by 1 / 0.75. A score of magnitude 1 always
		// yields rpsMaxBonus times the score.
		float scale = 1 / (c.rpsBonusCurvature + (1 - c.rpsBonusCurvature) * scorePow);
		float result = c.rpsMaxBonus * score * scale;
		return result;
	}

	public static float GetAttackerDisplayedAttack(float attackerRpsAttack, float attackerAttack, float defenderRpsAttack, float defenderAttack, float rpsBonus) {
		float damage = 0.0f;
		if (rpsBonus >= 0) {
			damage = attackerRpsAttack;
		} else {
			// For a negative bonus, the attacker's attack is the defender's attack scaled by the
			// ratio of the two RPS attacks.
			damage = (attackerRpsAttack / defenderRpsAttack) * defenderAttack;
		}
		// Mathf.Round sends halves to the even integer.
		return Mathf.Round(damage);
	}

	public static float GetDefenderDisplayedAttack(float attackerRpsAttack, float attackerAttack, float defenderRpsAttack, float defenderAttack, float rpsBonus) {
		float damage = 0.0f;
		if (rpsBonus >= 0) {
			damage = defenderRpsAttack;
		} else {
			damage = defenderAttack;
		}
		return Mathf.Round(damage);
	}
}
