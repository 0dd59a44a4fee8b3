// Music: clips Resources/Sounds/Music/<name>.
public enum soundTrack
{
	soundtrack_int,
	soundtrack_comics,
	giftbag,
	world_1,
	world_2,
	world_3,
	world_4,
}
