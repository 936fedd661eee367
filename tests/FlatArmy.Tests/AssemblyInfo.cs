using Xunit;

// The engine stand-in and the game keep static state (Main.Instance, CharacterData.Instance): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
