// Stand-in for Google Play Games' client configuration (GooglePlayGames.BasicApi): records what the game asks the sign-in for.
namespace GooglePlayGames.BasicApi
{
	public struct PlayGamesClientConfiguration
	{
		public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();

		public bool IsRequestingAuthCode { get; private set; }
		public bool IsForcingRefresh { get; private set; }
		public bool IsRequestingIdToken { get; private set; }
		public bool IsRequestingEmail { get; private set; }

		public class Builder
		{
			private bool authCode;
			private bool forceRefresh;
			private bool idToken;
			private bool email;

			public Builder RequestServerAuthCode(bool forceRefresh)
			{
				authCode = true;
				this.forceRefresh = forceRefresh;
				return this;
			}

			public Builder RequestIdToken()
			{
				idToken = true;
				return this;
			}

			public Builder RequestEmail()
			{
				email = true;
				return this;
			}

			public PlayGamesClientConfiguration Build()
			{
				return new PlayGamesClientConfiguration
				{
					IsRequestingAuthCode = authCode,
					IsForcingRefresh = forceRefresh,
					IsRequestingIdToken = idToken,
					IsRequestingEmail = email
				};
			}
		}
	}
}
