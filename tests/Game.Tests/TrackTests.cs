/*
 * Each test starts from the freshly opened track scene and reaches the TrackEditor singleton
 * through Editor and Scenery. The first test checks what generation built and the race status
 * change on StartGame, while the others edit the scenery, capture it with importEnvironmentObjs
 * and read objectDescriptor.
 */
using UnityEngine;
using Xunit;

// The developers' track scene (track_generator: RuntimeTrackGenerator builds TrackFiles/t1, a scaled tree and a stack of three
// clamps beside it) and the track editor's capture of the scenery (importEnvironmentObjs, saveToFile, Init).
public class TrackTests : GameTest
{
	public TrackTests()
	{
		Open("track_generator");
	}

	static TrackEditor Editor { get { return TrackEditor.Instance; } }
	static Transform Scenery { get { return Editor.Env.enviromentPivot.transform; } }

	[Fact]
	public void TheGeneratorBuildsTheBlocksOfItsTrackFileAndStartsTheRaceState()
	{
		Assert.Equal("t1", Editor.name);
		Assert.Equal(19, Editor.Track.RaceBlocks.Count);
		// the blocks, then the scenery's pivot
		Assert.Equal(20, Editor.transform.childCount);
		Assert.IsType<StartBlock>(Editor.Track.RaceBlocks[0]);
		Assert.Equal(2, Scenery.childCount);

		Assert.Equal(RuntimeTrackGenerator.gameStatus.starting, RuntimeTrackGenerator.Instance.Status);
		RuntimeTrackGenerator.Instance.StartGame();
		Assert.Equal(RuntimeTrackGenerator.gameStatus.started, RuntimeTrackGenerator.Instance.Status);
	}

	[Fact]
	public void SceneryMovedCapturedAndSavedIsPlacedThereByTheNextInitScaledAndStacked()
	{
		Scenery.GetChild(0).localPosition += new Vector3(5f, 0f, 0f);
		Editor.importEnvironmentObjs();
		// The tree is captured at x 45, so it began at x 40 before the 5 added above; its scale
		// part 0.5,1,0.5 comes back after Init as 1.5,2,1.5.
		Assert.Equal("-Tree@45,0,30@0,45,0@1@0.5,1,0.5 -Clamp@-10,0,-12@0,90,0@3", Editor.objectDescriptor);
		Editor.saveToFile("t1_saved");

		Editor.Reset();
		Editor.Init("t1_saved");
		Assert.Equal(19, Editor.Track.RaceBlocks.Count);
		Transform tree = Scenery.GetChild(0);
		Assert.Equal(new Vector3(45f, 0f, 30f), tree.localPosition);
		Assert.Equal(new Vector3(1.5f, 2f, 1.5f), tree.localScale);
		Transform clamps = Scenery.GetChild(1);
		Assert.Equal(3, clamps.childCount);
		// The angle is compared to three decimal places because localEulerAngles is recomputed
		// from the stored rotation.
		Assert.Equal(90f, clamps.localEulerAngles.y, 3);
	}

	[Fact]
	public void TinyValuesPrintAsZeroAndAnUnscaledObjectHasNoScalePart()
	{
		Transform tree = Scenery.GetChild(0);
		tree.localScale = Vector3.one;
		tree.localPosition = new Vector3(0.0004f, -0.0009f, 30.25f);
		Editor.importEnvironmentObjs();
		// The position parts 0.0004 and -0.0009 print as 0, and the unit scale leaves the tree's
		// entry with no scale part.
		Assert.StartsWith("-Tree@0,0,30.25@0,45,0 -Clamp@", Editor.objectDescriptor);
	}
}
