/*
 * Arranges child elements left to right in rows of fixed height, taking each child's width from
 * its LayoutElement preferredWidth and wrapping to a new row when the next child would pass the
 * right padding. It then sets its own height to fit the number of rows.
 * CalculateLayoutInputVertical counts the rows with the same wrap rules that SetCellsAlongAxis
 * uses to place the children, so both must be changed together. Every child needs a LayoutElement
 * component.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using UnityEngine.Events;

public class MyGridLayoutGroup : LayoutGroup {

	[SerializeField]protected float m_CellHeight=100;
	[SerializeField]protected Vector2 m_Spacing=Vector2.zero;

	protected MyGridLayoutGroup(){}

	public float cellHeight{get{return m_CellHeight;}set{SetProperty(ref m_CellHeight,value);}}
	public Vector2 spacing{get{return m_Spacing;}set{SetProperty(ref m_Spacing,value);}}
	/// <summary>
	/// The minimum and preferred width are both the current width, so the group never asks for more
	/// horizontal space than it already has.
	/// </summary>
	public override void CalculateLayoutInputHorizontal(){
		
		base.CalculateLayoutInputHorizontal();
		
		// fixed cell dimensions
		SetLayoutInputForAxis (rectTransform.rect.size.x, rectTransform.rect.size.x, -1, 0);
		
	}
	
	public override void CalculateLayoutInputVertical(){
		int SumRow=0;
		// RowWidth is the right-hand limit. Sum is the running x position, starting at the left
		// padding.
		float RowWidth=rectTransform.rect.size.x-padding.right;
		float Sum=padding.left;
		for(int i=0;i<rectChildren.Count;i++)
		{

			float TempWidth=rectChildren[i].GetComponent<LayoutElement>().preferredWidth;
			// A Sum equal to padding.left means a row is just starting. A child wider than the
			// whole row stops the count, and the earlier layout input stays in place.
			if(Sum==padding.left)
			{
				Sum+=TempWidth;
				if(Sum>RowWidth)
				{
					
					Debug.LogWarning("单个子物体宽度大于容器宽度");
					return;
				}
			}
			else
			{
				Sum+=spacing.x;
				
				// If the spacing alone reaches the limit, the child starts a new row.
				if(Sum>=RowWidth)
				{
					SumRow+=1;

					Sum=padding.left+TempWidth;
				}
				else
				{
					Sum+=TempWidth;
					if(Sum>RowWidth)
					{
						SumRow+=1;
						
						Sum=padding.left+TempWidth;


	
					}
					else if(Sum==RowWidth)
					{
						// An exact fit closes the row and resets Sum, so the next child starts a
						// fresh row.
						SumRow+=1;
						Sum=padding.left;


					}
				}
			}

		}


		// Counts the last, still open row. With no children this still gives a height of one row.
		SumRow+=1;
		// For example, vertical padding 20, cellHeight 100, spacing.y 10 and 3 rows give 20 + 110
		// × 3 − 10 = 340.
		float Height=padding.vertical+(cellHeight+spacing.y)*SumRow-spacing.y;

		// fixed cell dimensions
		SetLayoutInputForAxis (Height,Height, -1, 1);

		#region 修改矩形的锚点
		// Pins the group to its parent's top edge and stretches it across the width, then moves
		// the bottom edge so the rect is exactly Height tall below its top.
		rectTransform.anchorMin=new Vector2(0,1);
		rectTransform.anchorMax=new Vector2(1,1);
		rectTransform.offsetMax=new Vector2(0,rectTransform.offsetMax.y);
		rectTransform.offsetMin=new Vector2(0,rectTransform.offsetMax.y-Height);
		#endregion
	}
	
	/// <summary>
	/// Left empty because x positions depend on row wrapping, and both x and y are set together in
	/// SetLayoutVertical.
	/// </summary>
	public override void SetLayoutHorizontal() {
		
	}
	
	public override void SetLayoutVertical()
	{
		SetCellsAlongAxis (1);
	}

	void SetCellsAlongAxis(int axis){

		if(axis==0)
		{
			for(int i=0;i<rectChildren.Count;i++)
			{
				RectTransform rect=rectChildren[i];
				
				m_Tracker.Add(this,rect,DrivenTransformProperties.Anchors|DrivenTransformProperties.AnchoredPosition);
				
				rect.anchorMin=Vector2.up;
				rect.anchorMax=Vector2.up;
				rect.sizeDelta=new Vector2 (rect.GetComponent<LayoutElement>().preferredWidth,cellHeight);
			}
			return;
		}
		int Row=0;
		
		float RowWidth=rectTransform.rect.size.x-padding.right;
		
		float Sum=padding.left;
		float Position=0;
		
		float YPoint=0;
		// Handling for a flexible grid system
		for(int i=0;i<rectChildren.Count;i++) {
			// By default the child sits on the current row; a wrap below moves it to the next row.
			YPoint=Row;
			float TempWidth=rectChildren[i].GetComponent<LayoutElement>().preferredWidth;
			
			if(Sum==padding.left)
			{
				Sum+=TempWidth;
				if(Sum>RowWidth)
				{
					
					Debug.LogWarning("单个子物体宽度大于容器宽度");
					return;
				}
				Position=Sum-TempWidth;
			}
			else
			{
				Sum+=spacing.x;
				
				if(Sum>=RowWidth)
				{
					Row+=1;
					YPoint=Row;
					Sum=padding.left+TempWidth;
					Position=Sum-TempWidth;
				}
				else
				{
					Sum+=TempWidth;
					if(Sum>RowWidth)
					{
						Row+=1;
						YPoint=Row;
						Sum=padding.left+TempWidth;
						Position=Sum-TempWidth;
						
						
					}
					else if(Sum==RowWidth)
					{
						// With an exact fit the child stays on the current row, because YPoint was
						// set before Row was increased; only the next child moves down.
						Row+=1;
						Position=Sum-TempWidth;
						Sum=padding.left;
						Debug.Log(rectChildren[i].name+":"+Position);
					}
					else
					{
						Position=Sum-TempWidth;
					}
				}
			}
			
			
			RectTransform rect=rectChildren[i];
			float LayoutWidth=rect.GetComponent<LayoutElement>().preferredWidth;
			// Setting up the element anchoring
			rect.anchorMin=Vector2.up;
			rect.anchorMax=Vector2.up;
			rect.pivot=new Vector2(0.5f,0.5f);
			rect.sizeDelta=new Vector2 (LayoutWidth,cellHeight);
			
			// Set position calculate data
			SetChildAlongAxis(rect,0,Position,LayoutWidth);
			// The y offset is measured from the top. For example, row 2 with padding.top 5,
			// cellHeight 100 and spacing 10 gives 5 + 110 × 2 = 225.
			SetChildAlongAxis(rectChildren[i],1,padding.top+(cellHeight+spacing[1])*YPoint,cellHeight);
		}
	}
}
