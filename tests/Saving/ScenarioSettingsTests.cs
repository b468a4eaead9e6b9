/*
 * Writes ScenarioSettings with ToBytes and reads them into a fresh object with FromBytes, passing
 * 45 as the second argument. It checks that the guid, name, welcome text, rights, modified time
 * and the one player role come back as written.
 */
using System;
using ylands;
using Xunit;

public class ScenarioSettingsTests
{
    [Fact]
    public void ScenarioSettingsReadBackWhatTheyWrite()
    {
        var settings = new ScenarioSettings
        {
            Guid = Guid.NewGuid(),
            Name = "Bay",
            Description = "two roles",
            WelcomeText = "hello",
            AuthorNickName = "me",
            Rights = ScenarioSettings.ScenarioRights.EDITED_BY_EVERYONE,
            mModifiedDateTime = new DateTime(2020, 5, 1, 10, 0, 0, DateTimeKind.Utc),
            PlayerRoles = new[] { new PlayerRole { Name = "Pirate", Description = "sails", MaxPlayerCount = 3, PlayerLoadout = PlayerLoadoutPreset.Empty } }
        };

        var copy = new ScenarioSettings();
        // The ArraySegment covers the whole byte array from offset 0.
        copy.FromBytes(new ArraySegment<byte>(settings.ToBytes()), 45);

        Assert.Equal(settings.Guid, copy.Guid);
        Assert.Equal("Bay", copy.Name);
        Assert.Equal("hello", copy.WelcomeText);
        Assert.Equal(ScenarioSettings.ScenarioRights.EDITED_BY_EVERYONE, copy.Rights);
        Assert.Equal(settings.mModifiedDateTime, copy.mModifiedDateTime);
        // Assert.Single checks that exactly one role came back and returns it for the checks
        // below.
        var role = Assert.Single(copy.PlayerRoles);
        Assert.Equal("Pirate", role.Name);
        Assert.Equal(3, role.MaxPlayerCount);
    }
}
