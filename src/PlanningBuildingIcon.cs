/*
 * Places a marker on the planning minimap for either a building or an enemy hero, and shows the
 * content for its kind. Clicking opens a hero tip or the building's info. Each Init clears the
 * other source, so CommonInit's toggles and Clicked see only one.
 */
using UnityEngine;

public class PlanningBuildingIcon : MonoBehaviour
{
	public GameObject bonusBuildingContent;
	public GameObject turretContent;
	public GameObject enemyBaseContent;
	public GameObject playerBaseContent;
	public GameObject enemyHeroContent;

	public GameObject toughIndicator;
	public GameObject[] speedIcons;
	public SmallItemImage heroBotIcon;

	Building building;
	EnemyHeroDeploy enemyHero;
	NanoMainLoop master;

	public void Init(Building building)
	{
		this.building = building;
		enemyHero = null;

		int speed = (int)building.spawnSpeed;

		if (building.IsEnemySpawn())
		{
			toughIndicator.SetActive(building.buildingType == Building.MainType.toughEnemy);
			// Lights the first icons, one per spawn speed step: speed 2 lights icons 0 and 1.
			for (int i = 0; i < speedIcons.Length; i++)
			{
				speedIcons[i].SetActive(i < speed);
			}
		}

		CommonInit(building.pos, speed);
	}

	public void Init(EnemyHeroDeploy enemyHero)
	{
		building = null;
		this.enemyHero = enemyHero;
		CommonInit(enemyHero.pos, 0);
		heroBotIcon.InitAsBot(enemyHero.model, Color.red);
	}

	void CommonInit(Pos pos, int speed)
	{
		// Clicked relies on master being set here.
		master = NanoMainLoop.instance;

		RectTransform rect = (RectTransform)transform;
		// Grid cell times the minimap cell size, lifted by 5 units on y.
		rect.anchoredPosition = new Vector2(pos.x * PlanningWindow.miniMapGridSize, pos.y * PlanningWindow.miniMapGridSize + 5);

		bonusBuildingContent.SetActive(building != null && building.buildingType == Building.MainType.bonusBuilding);
		turretContent.SetActive(building != null && building.buildingType == Building.MainType.lightTurret);
		enemyBaseContent.SetActive(building != null && building.IsEnemySpawn());
		playerBaseContent.SetActive(building != null && building.IsPlayerHome());
		enemyHeroContent.SetActive(enemyHero != null);
	}

	public void Clicked()
	{
		master.nanoAudio.ButtonClicked();
		if (enemyHero != null)
		{
			master.infoOverlay.InitForTip(gameObject, LS.Format("info.minimap.enemy_titan_X", enemyHero.model.Name()));
		}
		else
		{
			master.infoOverlay.InitForBuilding(gameObject, building);
		}
	}
}
