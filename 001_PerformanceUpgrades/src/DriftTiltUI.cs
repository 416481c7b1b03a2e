/*
 * Builds a fan of sprite blocks from one template object in the scene and recolours them to show a
 * tilt window. Create runs from Start, so the public methods rely on the blocks list already being
 * filled. List index i is the block i steps from the template, and each step is rotated further
 * clockwise. ShowTiltUI and AnimateIn only switch sprites on or off, while SetGreenWindow and
 * SetGreenEdges only set colours, so visibility and colour change independently.
 */
using UnityEngine;
using System;
using System.Collections;



public class DriftTiltUI : MonoBehaviour 
{
	public Color RedColor;
	public Color GreenColor;
	public Color YellowColor;
	
	public GameObject block;
	
	public int NumberOfBlocks = 30;
	public float AngleBetweenBlocks = 2.0f;
	
	private ArrayList blocks = new ArrayList();
	
	private bool _created = false; 
	
	private float tempTimer,percent;
	
	// Use this for initialization
	void Start ()
	{
		Create();
	}

	void Create ()
	{
		// The template becomes index 0 at the leftmost angle. With 30 blocks and 2 degrees it sits
		// at 30 degrees, and clone i sits at (15 - i) * 2, so index 29 ends at -28.
		block.transform.eulerAngles = new Vector3(0, 0, NumberOfBlocks*.5f*AngleBetweenBlocks);
		
		UISprite sprite = block.GetComponentInChildren<UISprite>();
		sprite.color = RedColor;
		sprite.enabled = false;
		
		blocks.Add(sprite);
		
		for(int i=1; i<NumberOfBlocks;i++)
		{
			GameObject newBlock = ((GameObject)Instantiate(block,block.transform.position,Quaternion.identity));
			newBlock.transform.parent = transform;
			newBlock.layer = LayerMask.NameToLayer("GUI"); 
			newBlock.transform.localEulerAngles = new Vector3(0, 0, (NumberOfBlocks*.5f-i)*AngleBetweenBlocks);
			newBlock.transform.localScale = Vector3.one;
			
			UISprite newSprite = newBlock.GetComponentInChildren<UISprite>();
			newSprite.color = RedColor;
			newSprite.enabled = false;

			blocks.Add(newSprite);
		}
			
		
		_created = true;
	}
	
	public void ShowTiltUI(bool show)
	{
		for(int i=0; i<NumberOfBlocks; i++)
		{
			((UISprite)blocks[i]).enabled = show;
		}
		
	}
	
	
	public void AnimateIn(float duration)
	{
		StartCoroutine(AnimateInWithDelay(duration));
	}
	
	IEnumerator AnimateInWithDelay(float duration)
	{
		// Shows the middle block at once, then one pair on each side of it every duration /
		// numIterations seconds. The timing comes from summing frame deltas.
		int middleBlock = (int)(NumberOfBlocks*.5f);
		((UISprite)blocks[middleBlock]).enabled = true;
		float timer = 0;
		
		int numIterations = (int)((NumberOfBlocks-1f)/2f);
		int i = 1;
		while(i < numIterations)
		{
			timer+=Time.deltaTime;
			if(timer > duration/numIterations)
			{
				if(middleBlock - i >= 0)
					((UISprite)blocks[middleBlock - i]).enabled = true;
				if(middleBlock + i < blocks.Count)
					((UISprite)blocks[middleBlock + i]).enabled = true;
				
				i++;
				timer = 0;
			}
			yield return new WaitForEndOfFrame();
		}
	}
	
	//percent: (0-1) % of blocks green
	//position: (0-1) where the green blocks will be centered at
	//yellowEdgePercent: (0-1) percentage of total blocks around the green block which will be yellow
	public void SetGreenWindow(float percent, float position, float yellowEdgePercent)
	{
		// Both bands include their end indexes. For 30 blocks, percent 0.2, position 0.5 and
		// yellowEdgePercent 0.2, pos is 15: green covers 12 to 18, and yellow covers 9 to 11 and
		// 19 to 21.
		int pos = (int)(NumberOfBlocks*position);
		int greenStart = pos-(int)(NumberOfBlocks * percent * .5f);
		int greenEnd = pos+(int)(NumberOfBlocks * percent * .5f);
		int yellowStart = greenStart - (int)(NumberOfBlocks * yellowEdgePercent * .5f);
		int yellowEnd = greenEnd + (int)(NumberOfBlocks * yellowEdgePercent * .5f);
		
		for(int i=0; i<NumberOfBlocks; i++)
		{
			if(i < yellowStart || i > yellowEnd)
			{
				((UISprite)blocks[i]).color = RedColor;
			}
			else if(i < greenStart || i > greenEnd)
			{
				((UISprite)blocks[i]).color = YellowColor;
			}
			else
			{
				((UISprite)blocks[i]).color = GreenColor;
			}
		}
	}

	//percent: (0-1) % of blocks green on each edge
	public void SetGreenEdges(float percent)
	{
		// CeilToInt rounds up, so 30 blocks at 0.1 gives 2 green blocks per side: indexes 0, 1, 28
		// and 29.
		int num = Mathf.CeilToInt(percent*NumberOfBlocks*.5f);
		for(int i=0; i<NumberOfBlocks; i++)
		{
			if(i < num || i >= NumberOfBlocks - num)
			{
				((UISprite)blocks[i]).color = GreenColor;
			}
			else 
			{
				((UISprite)blocks[i]).color = RedColor;
			}
		}
	}
}
