/*
 * Checks the profile model in memory: device numbering and pruning, packing of hat control ids,
 * deep cloning with relinked parents, case-insensitive equality and JSON normalisation.
 * EffectUsing builds a one-intention effect with one mapping per device id passed, so a repeated
 * id gives repeated mappings.
 */
using telneno.InputDeviceDB;
using Xunit;

public class ModelTests {

    private static ProfileEffect EffectUsing(params int[] aDeviceIds) {
        return new ProfileEffect { Intentions = { new ProfileIntention { InputMappings = aDeviceIds.Select(n => new InputMapping { DeviceId = n, EventType = 4 }).ToList() } } };
    }

    [Fact]
    public void AddDevice_NumbersFromOneAfterTheHighestId() {
        var oProfile = new Profile();
        var oFirst = new Device("Stick", 1, 2) { Id = 9 };
        // The preset Id 9 is ignored: the first device gets 1, and after a device with Id 5 the
        // next gets 6.
        Assert.Equal(1, oProfile.AddDevice(oFirst));
        Assert.Equal(1, oFirst.Id);
        oProfile.Devices.Add(new Device(5, "Wheel", 3, 4));
        Assert.Equal(6, oProfile.AddDevice(new Device("Pedals", 5, 6)));
    }

    [Fact]
    public void UpdateDevices_DropsUnusedDevicesAndRenumbersTheMappingsOfSubProfiles() {
        var oProfile = new Profile { Devices = { new Device(1, "A", 1, 1), new Device(2, "B", 2, 2), new Device(3, "C", 3, 3) } };
        oProfile.Effects.Add(EffectUsing(1));
        var oSubProfile = new Profile { Effects = { EffectUsing(3, 3) } };
        var oGroup = new ProfileGroup();
        oGroup.AddProfile(oSubProfile);
        oProfile.AddGroup(oGroup);

        // Device B (2) is used by no mapping and is dropped, and C is renumbered from 3 to 2. The
        // sub-profile's two mappings follow that change from 3 to 2.
        oProfile.UpdateDevices();

        Assert.Equal(new[] { (1, "A"), (2, "C") }, oProfile.Devices.Select(o => (o.Id, o.Name)));
        Assert.All(oSubProfile.Effects[0].Intentions[0].InputMappings, o => Assert.Equal(2, o.DeviceId));
        Assert.Equal(2, oProfile.GetNbEffectsForJoystick(3, 3));
    }

    [Fact]
    public void HatControlId_PacksTheHatAndItsDirection() {
        var oMapping = new InputMapping();
        oMapping.SetHatSubControlId(4);
        // 0x10002 holds hat 2 in its low part; the following SetHatSubControlId(3) replaces the
        // high part, giving 0x30002.
        oMapping.SetHatControlId(0x10002);
        oMapping.SetHatSubControlId(3);
        Assert.Equal(0x30002, oMapping.ControlId);
        Assert.Equal(2, oMapping.GetHatControlId());
        Assert.Equal(3, oMapping.GetHatSubControlId());
    }

    [Fact]
    public void CloneAndEquals_CopyDeeplyRelinkAndCompareIgnoringCase() {
        var oProfile = new Profile { Id = "p", Name = "Racing", Effects = { EffectUsing(1) } };
        oProfile.AfterJsonLoad();

        var oClone = (Profile)oProfile.Clone();
        Assert.True(oClone.Equals(oProfile));
        // The clone's effect and intention point at the clone's own objects, not at the
        // original's.
        Assert.Same(oClone, oClone.Effects[0].Profile);
        Assert.Same(oClone.Effects[0], oClone.Effects[0].Intentions[0].ProfileEffect);
        oClone.Effects[0].Intentions[0].InputMappings[0].DeviceId = 2;
        // Changing the clone's mapping leaves the original at 1, which shows the copy is deep;
        // after the change the two no longer compare equal.
        Assert.Equal(1, oProfile.Effects[0].Intentions[0].InputMappings[0].DeviceId);
        Assert.False(oClone.Equals(oProfile));

        Assert.True(new Profile { Name = "RACING" }.Equals(new Profile { Name = "racing" }));
    }

    [Fact]
    public void JsonFormating_WritesCompactCamelCaseAndDropsUnknownMembers() {
        // PascalCase input with an unknown "extra" member comes out camelCase and compact without
        // it, with id, lowLevel and highLevel filled with 0, 0 and 100.
        Assert.Equal("{\"id\":0,\"type\":2,\"name\":\"Press\",\"lowLevel\":0,\"highLevel\":100}", Tools.JsonFormating<TriggerAction>("{ \"Type\": 2, \"Name\": \"Press\", \"extra\": 1 }"));
    }
}
