/*
 * Builds a vertical list of toggle rows cloned from a hidden template, each row with two text
 * columns, and reports the texts of the first ticked row. Callers clear old rows with DestroyOld,
 * create new ones with Setup, then fill them by index with SetNames.
 */
using UnityEngine;
using UnityEngine.UI;

public class Checklist : MonoBehaviour 
{
	[SerializeField]
	private Toggle template;
	private Toggle[] items;
	private float heightDiff = 24;
	
	void Start ()
	{
		// An empty array lets DestroyOld run before any Setup has happened.
		items = new Toggle[0];
		template.gameObject.SetActive(false);
	}
	
	public void DestroyOld()
	{
		for (int i = 0; i < items.Length; i++)
		{
			if (items[i])
			Destroy(items[i].gameObject);
		}
	}
	
	public void Setup(int count)
	{
		items = new Toggle[count];
		for (int i = 0; i < items.Length; i++)
		{
			items[i] = Instantiate(template);
			items[i].transform.SetParent(transform);
			items[i].transform.localScale = Vector3.one;
			items[i].name = "item_" + i;
			items[i].isOn = false;
			
			// Rows stack downward heightDiff apart, so row 2 sits at y = -48.
			items[i].GetComponent<RectTransform>().localPosition = new Vector3(0,i * -heightDiff,0);
			
			items[i].gameObject.SetActive(true);
		}
	}
	
	public void SetNames(int id, string col_1, string col_2)
	{
		items[id].GetComponent<Toggle>().transform.FindChild("Col_1").GetComponent<Text>().text = col_1;
		items[id].GetComponent<Toggle>().transform.FindChild("Col_2").GetComponent<Text>().text = col_2;
	}
	
	public string[] GetItemData()
	{
		// Two empty strings are returned when no row is ticked.
		string[] data = {string.Empty,string.Empty};
		for (int i = 0; i < items.Length; i++)
		{
			if (items[i].isOn)
			{
				data[0] = items[i].GetComponent<Toggle>().transform.FindChild("Col_1").GetComponent<Text>().text;
				data[1] = items[i].GetComponent<Toggle>().transform.FindChild("Col_2").GetComponent<Text>().text;
				return data;
			}
		}
		return data;
	}
	

}
