/*
 * Checks how item config texts turn into per-prefab settings: the kinds of names, groups, the
 * 'all' section, world-level filling, layering across files and error reporting.
 */
using System.Collections.Generic;
using Xunit;

namespace CreatureLevelControl.Tests;

public class ItemConfigTests
{
	[Fact]
	public void EachKindOfNamePicksItsItem()
	{
		// Prefab name, $token, German word and English words with different case and spacing all
		// reach the same item. Both CopperOre entries merge into one, and Stone, which no entry
		// names, is absent.
		Dictionary<string, ItemConfig> items = Game.Process("CopperOre: {weight: 1}\n$item_wood: {weight: 2}\nBrot: {weight: 3}\ncopper Ore: {stack: 4}");

		Assert.Equal(1, items["CopperOre"].itemWeight);
		Assert.Equal(2, items["Wood"].itemWeight);
		Assert.Equal(3, items["Bread"].itemWeight);
		Assert.Equal(4, items["CopperOre"].itemStack);
		Assert.Equal(3, items.Count);
	}

	[Fact]
	public void GroupsAndAllApplyAndTheMostSpecificWins()
	{
		// Wood reaches building through its German name Holz, then stuff, then loop, and loop
		// listing stuff back stops the recursion. Wood takes weight 1 from its own entry, stack 3
		// from building, and stack factor 5 and floating from loop; Bread gets only the 'all'
		// values.
		Dictionary<string, ItemConfig> items = Game.Process(@"
groups:
  building: [Holz, stone]
  stuff: [building, loop]
  loop: [stuff]
wood: {weight: 1}
building: {weight: 2, stack: 3}
loop: {stack: 4, stack factor: 5, floating: true}
ore: {weight: 6, stack: 7}
all: {weight: 8, stack: 9, stack factor: 10, floating: false}
");

		Assert.Equal((1f, 3, 5f, true), (items["Wood"].itemWeight, items["Wood"].itemStack, items["Wood"].itemStackFactor, items["Wood"].itemFloating));
		Assert.Equal((2f, 3, 5f, true), (items["Stone"].itemWeight, items["Stone"].itemStack, items["Stone"].itemStackFactor, items["Stone"].itemFloating));
		Assert.Equal((6f, 7, 10f, false), (items["CopperOre"].itemWeight, items["CopperOre"].itemStack, items["CopperOre"].itemStackFactor, items["CopperOre"].itemFloating));
		Assert.Equal((8f, 9, 10f, false), (items["Bread"].itemWeight, items["Bread"].itemStack, items["Bread"].itemStackFactor, items["Bread"].itemFloating));
	}

	[Fact]
	public void WorldLevelsFillFromTheLevelBelow()
	{
		Dictionary<string, ItemConfig> items = Game.Process("Wood: {amount: {2: 3.5, 4: 5}, pickup: false}\nBread: {weight factor: 2}");

		// The fill traced in fillWorldLevels: levels 0 and 1 have nothing below them, and level 3
		// copies level 2.
		Assert.Equal(new Dictionary<int, float?> { { 0, null }, { 1, null }, { 2, 3.5f }, { 3, 3.5f }, { 4, 5 } }, items["Wood"].worldLevelToLootAmount);
		// A plain scalar sets level 0 only.
		Assert.Equal(new Dictionary<int, bool?> { { 0, false } }, items["Wood"].worldLevelToLootPickup);
		Assert.Null(items["Bread"].worldLevelToLootAmount);
	}

	[Fact]
	public void FilesAddUpAndALaterSettingReplaces()
	{
		Dictionary<string, ItemConfig> items = Game.Process("groups: {fuel: [wood]}\nWood: {weight: 1, stack: 2}", "Wood: {weight: 3}\nfuel: {teleportable: true}");

		// The fuel group from the first file applies in the second file. Weight 3 replaces 1 while
		// stack 2 survives.
		Assert.Equal((3f, 2, true), (items["Wood"].itemWeight, items["Wood"].itemStack, items["Wood"].worldLevelToItemTeleportable![0]));
	}

	[Fact]
	public void WrongValuesAreReportedAndSkipped()
	{
		Game.SetupLanguages();
		Game.AwakeObjectDB();
		ItemConfig.ConfigFile config = new();

		// Wood's unreadable weight is skipped and its amount mapping is dropped whole, yet its
		// stack still reads. Bread's stack is a mapping, not a scalar. Type names come from
		// typeof(T).Name.
		Assert.Equal(new[] { "Section 'Wood', key 'weight': 'heavy' is not a Single, skipped", "Section 'Wood', key 'amount': 'x' is not a Int32, skipped", "Section 'Bread', key 'stack': '{ { x, 1 } }' is not a Int32, skipped" }, config.Parse("Wood: {weight: heavy, amount: {x: 1}, stack: 2}\nBread: {stack: {x: 1}, loss: true}"));
		// Broken YAML yields a single error, and the errors from the previous call are gone.
		Assert.StartsWith("Invalid YAML", Assert.Single(config.Parse("Stone: {weight: [")));

		Dictionary<string, ItemConfig> items = config.Process();
		Assert.Equal((null, null, 2), (items["Wood"].itemWeight, items["Wood"].worldLevelToLootAmount, items["Wood"].itemStack));
		Assert.True(items["Bread"].worldLevelToItemLoss![0]);
	}
}
