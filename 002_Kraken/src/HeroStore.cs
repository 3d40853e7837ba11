using System.Collections.Generic;
using JALMELIO.Observation;

/// <summary>
/// Holds the player's dragons (heroes) by hero type from "user_heroes", and the running tier-up and
/// rank-up timers by hero type from "hero_tier_timers" and "hero_rank_timers", from responses and
/// game-state snapshots; answers which dragon can act next.
/// </summary>
public class HeroStore : KrakenBaseStore<HeroStore> {

    public readonly ObservableDictionary<int, UserHero> userHeroes;
    public readonly ObservableDictionary<int, HeroTierTimer> heroTierTimers;
    public readonly ObservableDictionary<int, HeroRankTimer> heroRankTimers;

    public HeroStore() {
        storeTrx.Add(userHeroes = new ObservableDictionary<int, UserHero>());
        storeTrx.Add(heroTierTimers = new ObservableDictionary<int, HeroTierTimer>());
        storeTrx.Add(heroRankTimers = new ObservableDictionary<int, HeroRankTimer>());

        RemoteClient remote = KrakenApplication.Instance.remoteClient;
        remote.AddResponseHook<List<UserHero>>("user_heroes", this, OnUserHeroesUpdate);
        remote.AddResponseHook<List<HeroTierTimer>>("hero_tier_timers", this, OnHeroTierTimersUpdate);
        remote.AddResponseHook<List<HeroRankTimer>>("hero_rank_timers", this, OnHeroRankTimersUpdate);
    }

    public void OnGameStateUpdate(GameState gameState) {
        OnUserHeroesUpdate(gameState.userHeroes);
        OnHeroTierTimersUpdate(gameState.heroTierTimers);
        OnHeroRankTimersUpdate(gameState.heroRankTimers);
    }

    /// <summary>
    /// Heroes in the payload replace the stored ones; an older row version than the stored one is
    /// ignored.
    /// </summary>
    public void OnUserHeroesUpdate(List<UserHero> heroes) {
        if (heroes == null) {
            return;
        }
        var hasTrx = userHeroes.BeginTransaction();
        foreach (var hero in heroes) {
            if (hero == null) {
                continue;
            }
            UserHero stored;
            if (userHeroes.TryGetValue(hero.heroType, out stored) && stored != null && stored.rowVersion > hero.rowVersion) {
                continue;
            }
            userHeroes[hero.heroType] = hero;
        }
        if (hasTrx) {
            userHeroes.CommitTransaction();
        }
    }

    /// <summary>
    /// The list holds every running tier-up; finished ones are dropped.
    /// </summary>
    public void OnHeroTierTimersUpdate(List<HeroTierTimer> timers) {
        ReplaceTimers(heroTierTimers, timers, timer => timer.heroType);
    }

    public void OnHeroRankTimersUpdate(List<HeroRankTimer> timers) {
        ReplaceTimers(heroRankTimers, timers, timer => timer.heroType);
    }

    private static void ReplaceTimers<T>(ObservableDictionary<int, T> store, List<T> timers, System.Func<T, int> heroTypeOf) where T : class {
        if (timers == null) {
            return;
        }
        var hasTrx = store.BeginTransaction();
        store.Clear();
        foreach (var timer in timers) {
            if (timer != null) {
                store[heroTypeOf(timer)] = timer;
            }
        }
        if (hasTrx) {
            store.CommitTransaction();
        }
    }

    /// <summary>
    /// Types of the dragons the player has hatched.
    /// </summary>
    public List<int> ownedHeroTypes {
        get {
            var result = new List<int>();
            foreach (var hero in userHeroes.Values) {
                if (UserHero.IsOwned(hero)) {
                    result.Add(hero.heroType);
                }
            }
            return result;
        }
    }

    /// <summary>
    /// Only one tier-up or rank-up runs at a time.
    /// </summary>
    public bool IsProgressTimerRunning() {
        return heroTierTimers.Count > 0 || heroRankTimers.Count > 0;
    }

    public int GetTierTimerHeroType() {
        foreach (var timer in heroTierTimers.Values) {
            return timer.heroType;
        }
        return 0;
    }

    public int GetRankTimerHeroType() {
        foreach (var timer in heroRankTimers.Values) {
            return timer.heroType;
        }
        return 0;
    }

    public int GetHatchCapableHeroType() {
        return FirstHero(hero => hero.CanHatch());
    }

    public int GetRankCapableHeroType() {
        return FirstHero(hero => hero.active && hero.CanRankUp());
    }

    public int GetTierCapableHeroType() {
        return FirstHero(hero => hero.active && hero.CanTierUp());
    }

    public int GetRelicAvailableHeroType() {
        return FirstHero(hero => hero.active && hero.HasRelicToEquipOrCraft());
    }

    /// <summary>
    /// The lowest hero type that matches, 0 when none does.
    /// </summary>
    private int FirstHero(System.Predicate<UserHero> match) {
        int found = 0;
        foreach (var hero in userHeroes.Values) {
            if (hero != null && match(hero) && (found == 0 || hero.heroType < found)) {
                found = hero.heroType;
            }
        }
        return found;
    }
}
