using UnityEngine;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine.UI;

/// <summary>
/// One order line holding price, quantity and note. PriceChange is raised after any price or
/// quantity change.
/// </summary>
public class OrderProduct : MonoBehaviour 
{
	public delegate void PriceChangeEventHandler();
	public event PriceChangeEventHandler PriceChange;
	private InputField PriceInput;
	private InputField SumInput;
	private InputField NoteInput;
	public int Sum = 1;
	public string Note = string.Empty;
	public double Price = 0;
	// Use this for initialization
	void Start () 
	{
		// These child names must exist, and no handler may run before Start has set these fields.
		PriceInput = transform.FindChild ("PriceInputField").GetComponent<InputField> ();
		SumInput = transform.FindChild ("SumInputField").GetComponent<InputField> ();
		NoteInput = transform.FindChild ("NoteInputField").GetComponent<InputField> ();
	}
	//获取价格更改事件截止
	public void PriceEndEdit()
	{
		// Text that is not a number (empty, "." or "-") becomes 0; a dot is the decimal point whatever
		// the device's locale.
		if (!double.TryParse (PriceInput.text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out Price))
		{
			PriceInput.text = "0";
			Price = 0;
		}
		if(PriceChange!=null)
		PriceChange ();
	}
	//获取价格输入事件
	public void PriceEdit()
	{
		//小数点后俩位
		if(PriceInput.text.Contains(".")&&PriceInput.text.IndexOf(".")<PriceInput.text.Length-2)
		{PriceInput.text = PriceInput.text.Substring(0,PriceInput.text.IndexOf(".")+3);}
		//剔除多余的0
		if(PriceInput.text.Length>1&&PriceInput.text.Substring(0,1)=="0"&&PriceInput.text.Substring(1,1)!=".")
		{PriceInput.text = PriceInput.text.Remove(0,1);}
	}
	//获取数量更改事件截止
	public void SumEndEdit()
	{
		// Text that is not a whole number from 1 to int.MaxValue (empty, "0", "-" or a negative) becomes 1.
		if (!int.TryParse (SumInput.text, out Sum) || Sum < 1)
		{
			SumInput.text = "1";
			Sum = 1;
		}
		if(PriceChange!=null)
		PriceChange ();
	}
	//获取数量输入事件
	public void SumEdit()
	{
		//剔除多余的0
		if(SumInput.text.Length>1&&SumInput.text.Substring(0,1)=="0")
		{SumInput.text = SumInput.text.Remove(0,1);}
	}
	//按钮点击更改数量方法
	public void ChangeSum(Button Btn)
	{
		switch (Btn.name)
		{
		case "Add":
			// Add stops at 999999, though a typed quantity may reach int.MaxValue.
			if(Sum<999999)
			{Sum++;}
			break;
		case "Minus":
			if(Sum>1)
			{Sum--;}
			break;
		}
		
		SumInput.text = Sum.ToString ();
		if(PriceChange!=null)
		PriceChange ();
	}
	
	//获取备注更改事件截止
	public void NoteEndEdit()
	{
		// Note never contains '*'.
		NoteInput.text = NoteInput.text.Replace ("*", string.Empty);
		Note = NoteInput.text ;
	}
	

}
