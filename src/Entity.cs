/// <summary>
/// Members take implicit values 0 to 21 in listed order, so none is the default, and inserting or
/// reordering a member renumbers every member after it.
/// </summary>
public enum Entity {
	none, blocker, breakable, playerBot, enemyBot, dyingBot, corpse, playerBuilding, enemyBuilding, playerDestroyed, enemyDestroyed, blastWave, cloud, boostEffect, enemyDeploy, ownBot, opponentBot, opponentBuilding, draggableCorpse, goAround, bigMove, frozenOwn
}
