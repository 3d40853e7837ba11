/*
 * Shows one basic prerequisite as a row: an activity sprite chosen from the tech tree requirement
 * type, a name from the caller's delegate, a met or not-met icon and color, and a hotlink button
 * shown only while the requirement is unmet and a hotlink exists. The hotlink is kept until the
 * pooled object is destroyed.
 */
using JALMELIO.Prerequisite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class PrerequisiteBasicDisplay : PoolableObject
{
	[Header("Components")]
	public Image typeDisplay;

	public TextMeshProUGUI nameDisplay;

	public GameObject hotlinkContainer;

	public Image iconDisplay;

	public CanvasGroup canvasGroup;

	[Space]
	public Sprite requirementMet;

	public Color requirementMetColor;

	[Space]
	public Sprite requirementNotMet;

	public Color requirementNotMetColor;

	[Header("Tutorial")]
	public TutorialUIItem tutorialHotlinkItem;

	private PrerequisiteDisplayRoot.PrerequisiteHotlink hotlink;

	public void Setup(BasicPrerequisite prereq, PrerequisiteDisplayRoot.PrerequisiteNameDelegate nameDelegate, PrerequisiteDisplayRoot.PrerequisiteValueDelegate valueDelegate, PrerequisiteDisplayRoot.PrerequisiteHotlinkDelegate hotlinkDelegate, bool overallMet = false)
	{
		Requirement value;
		if (Singleton<TechTreeStore>.Instance.techTree.requirements.TryGetValue(prereq.prerequisiteId, out value))
		{
			switch (value.type)
			{
			case RequirementType.BUILDING:
				typeDisplay.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.build;
				break;
			case RequirementType.RESEARCH:
				typeDisplay.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.research;
				break;
			default:
				typeDisplay.sprite = SingletonBehaviour<AssetContainerController>.Instance.uiAsset.activity.quest;
				break;
			}
		}
		// The prerequisite itself judges whether it is met, against the user's current value for
		// this id as supplied by the caller.
		bool flag = prereq._Eval(valueDelegate(prereq.prerequisiteId));
		if (hotlinkDelegate != null)
		{
			hotlink = hotlinkDelegate(prereq.prerequisiteId);
		}
		hotlinkContainer.SetActive(hotlink != null && !flag);
		nameDisplay.text = nameDelegate(prereq.prerequisiteId, prereq.operand);
		iconDisplay.sprite = (flag ? requirementMet : requirementNotMet);
		// When the whole set is already met, unmet rows hide their icon and every row uses the met
		// color.
		iconDisplay.enabled = !overallMet || flag;
		nameDisplay.color = ((!overallMet && !flag) ? requirementNotMetColor : requirementMetColor);
		if (TutorialController.RunningInstance != null && tutorialHotlinkItem != null)
		{
			// Gives the tutorial item a name built from this prerequisite's id and operand, so a
			// running tutorial can address this row.
			tutorialHotlinkItem.SetTutorialItemName($"PrerequisiteBasicDisplay-{prereq.prerequisiteId}-{prereq.operand}");
		}
	}

	public void OnHotlinkClick()
	{
		hotlink();
	}

	public override bool Destroy()
	{
		hotlink = null;
		return base.Destroy();
	}
}
