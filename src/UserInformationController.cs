/*
 * Runs the user profile panel. It shows cached details from UserDataHelper and switches between
 * the ShowInformation, ModifyInformation and ModifyPhoneNumber child panels by turning them on and
 * off. Name and sex edits, and phone number changes, are posted to GlobalClass.NetworkApi, with
 * the form field "a" choosing the action. Replies are split on '*': "1" means success and "-1"
 * carries an error message. Changing the phone number takes two steps: GetVerificationCode_Click
 * obtains a code id through ImageCodeView and starts a 60-second button countdown, and
 * ModifyPhoneNumber_Sumbit refuses to send until that id is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
public class UserInformationController : MonoBehaviour {	
	public GameObject InformationObject;
	private string VerificationCodeID=string.Empty;
	private int WaitVerificationCodeTime;
	// Use this for initialization
	void Start () {
		// Fills the labels before the panel is shown, so it never appears with empty labels.
		SetUserInfromation();
		InformationObject.SetActive(true);
	}

	//界面设置
	/// <summary>
	/// 设置用户个人信息
	/// </summary>
	public void SetUserInfromation()
	{
		InformationObject.transform.Find("ShowInformation/UsreName/UserNmaeText").GetComponent<Text>().text=UserDataHelper.User_Name;
		InformationObject.transform.Find("ShowInformation/PeopleName/PeopleNameText").GetComponent<Text>().text=UserDataHelper.PeopleName;
		InformationObject.transform.Find("ShowInformation/PhoneNumber/PhoneNumberText").GetComponent<Text>().text=UserDataHelper.PhoneNumber;
		InformationObject.transform.Find("ShowInformation/Sex/SexText").GetComponent<Text>().text=UserDataHelper.Sex;
	}

	/// <summary>
	/// 显示修改用户信息界面
	/// </summary>
	public void ModifyInformationShow()
	{
		InformationObject.transform.Find("ShowInformation").gameObject.SetActive(false);
		InformationObject.transform.Find("ModifyInformation").gameObject.SetActive(true);

		InformationObject.transform.Find("ModifyInformation/PeopleName/InputField").GetComponent<InputField>().text=UserDataHelper.PeopleName;
		// When sex is empty, toggle "1" (Man) is selected by default.
		if(UserDataHelper.Sex=="Man" || UserDataHelper.Sex==string.Empty)
		{
			InformationObject.transform.Find("ModifyInformation/Sex/1").GetComponent<Toggle>().isOn=true;
		}
		else
		{
			InformationObject.transform.Find("ModifyInformation/Sex/0").GetComponent<Toggle>().isOn=true;
		}
	}
	/// <summary>
	/// 修改信息窗口关闭
	/// </summary>
	public void ModifyInformationClose()
	{
		InformationObject.transform.Find("ShowInformation").gameObject.SetActive(true);
		InformationObject.transform.Find("ModifyInformation").gameObject.SetActive(false);

	}

	/// <summary>
	/// 修改信息提交
	/// </summary>
	public void ModifyInformation_Sumbit()
	{
		// Stays empty when neither toggle is on, and is sent that way.
		string Sex=string.Empty;

		if(InformationObject.transform.Find("ModifyInformation/Sex/1").GetComponent<Toggle>().isOn)
		{
			Sex="Man";
		}
		else if(InformationObject.transform.Find("ModifyInformation/Sex/0").GetComponent<Toggle>().isOn)
		{
			Sex="Woman";
		}

		string PeopleName=InformationObject.transform.Find("ModifyInformation/PeopleName/InputField").GetComponent<InputField>().text;

		SumbitInformation(PeopleName,Sex);

	}

	private void SumbitInformation(string people_name,string sex)
	{
		// Sends only when something changed. An empty name still counts as a change, but the
		// nickname field is then left out and the stored name is kept on success.
		if(people_name!=UserDataHelper.PeopleName || sex!=UserDataHelper.Sex)
		{
			WWWForm form = new WWWForm();
			form.AddField("a","modify");

			if(people_name!=string.Empty)
			{
				form.AddField("nickname",people_name);
			}

			form.AddField("xingbie",sex);
			form.AddField("name",UserDataHelper.User_Name);
			WWW www = new WWW(GlobalClass.NetworkApi,form);
			UguiWaitingBox.Show("Submit...",www,(WWWResult)=>{
				UguiWaitingBox.Close();
				if(string.IsNullOrEmpty(WWWResult.error))
				{
					string[] temp=WWWResult.text.Split(new char[]{'*'});
					
					switch (temp[0])
					{
					case "1":
						if(people_name!=string.Empty)
						{
							UserDataHelper.PeopleName=people_name;
						}
						// The cache is updated before the view is refreshed, so the labels and the
						// menu's sex icon show the new values.
						UserDataHelper.Sex=sex;
					ModifyInformationClose();
					SetUserInfromation();
					MenuController.Init.SetSexIcon(UserDataHelper.Sex);
						break;
					case "-1":
						UguiMessageBox.Show("Message",temp[1]);
						break;
					}	
				}
				else
				{
					UguiMessageBox.Show("Message","Network connection error, please try again");
				}
			});
		}
		else
		{
			UguiMessageBox.Show("Message","The information has not changed");
		}
	}

	public void ModifyPhoneNumberShow()
	{
		InformationObject.transform.Find("ShowInformation").gameObject.SetActive(false);
		InformationObject.transform.Find("ModifyPhoneNumber").gameObject.SetActive(true);

	}
	/// <summary>
	/// 显示国家代码选择菜单
	/// </summary>
	/// <param name="CoutryCodeText">显示国家代码的Text组件.</param>
	public void SelectCoutryCode(Text CoutryCodeText)
	{
		CoutryCodeController.OpenCoutryCode(CoutryCodeText,true);
	}

	/// <summary>
	/// 获取验证码
	/// </summary>
	/// <param name="Btn">获取验证码按钮.</param>
	public void GetVerificationCode_Click(Button Btn)
	{
		string PhoneNumber=InformationObject.transform.Find("ModifyPhoneNumber/PhoneNumber/InputField").GetComponent<InputField>().text;

		// Takes the text after the first '+' in the label, for example "+1" gives "1". The label
		// must contain a '+'.
		string coutrycode=InformationObject.transform.Find("ModifyPhoneNumber/CoutryCode/Button/Text").GetComponent<Text>().text.Split(new char[]{'+'})[1];



		if(coutrycode!=string.Empty)
		{
			if(PhoneNumber!=string.Empty)
			{
				// Clears the old id so that a submit made while a new request is pending cannot
				// reuse an earlier code id.
				VerificationCodeID=string.Empty;
				
				
				ImageCodeView.Show(coutrycode,PhoneNumber,(Result)=>{
					VerificationCodeID=Result;
			
					// The countdown starts only after ImageCodeView returns an id, not when the
					// button is clicked.
					StartCoroutine("IVerificationCodeTimer",Btn);
				});
			}
			else
			{
				UguiMessageBox.Show("Message","Please input the cell phone number");
			}

		}
		else
		{
			UguiMessageBox.Show("Message","Please select code");
		}

	}

	IEnumerator IVerificationCodeTimer(Button Btn)
	{
		
		Btn.interactable=false;
		// While it counts down, the button label reads "60S", "59S" and so on, once per second,
		// and the button stays disabled until the count reaches zero.
		WaitVerificationCodeTime=60;
		Text Label=Btn.transform.Find("Text").GetComponent<Text>();
		string LastText="S";
		while(WaitVerificationCodeTime>0)
		{
			Label.text=WaitVerificationCodeTime.ToString()+LastText;
			yield return new WaitForSeconds(1);
			WaitVerificationCodeTime--;
		}
		Label.text="Get verification code";
		Btn.interactable=true;
	}

	/// <summary>
	/// 修改电话号码关闭返回
	/// </summary>
	public void ModifyPhoneNumberClose()
	{
		InformationObject.transform.Find("ShowInformation").gameObject.SetActive(true);
		InformationObject.transform.Find("ModifyPhoneNumber").gameObject.SetActive(false);
		// Empties both inputs so the panel starts blank when it is opened again.
		InformationObject.transform.Find("ModifyPhoneNumber/PhoneNumber/InputField").GetComponent<InputField>().text=string.Empty;
		InformationObject.transform.Find("ModifyPhoneNumber/Verification/InputField").GetComponent<InputField>().text=string.Empty;
	}

	/// <summary>
	/// 修改电话号码提交
	/// </summary>
	public void ModifyPhoneNumber_Sumbit()
	{
		string phone_number=InformationObject.transform.Find("ModifyPhoneNumber/PhoneNumber/InputField").GetComponent<InputField>().text;
		string verification_code=InformationObject.transform.Find("ModifyPhoneNumber/Verification/InputField").GetComponent<InputField>().text;
		string coutrycode=InformationObject.transform.Find("ModifyPhoneNumber/CoutryCode/Button/Text").GetComponent<Text>().text.Split(new char[]{'+'})[1];
		
		if(coutrycode!=string.Empty)
		{
			if(phone_number!=string.Empty)
			{
				if(verification_code!=string.Empty)
				{
					// This id comes only from the ImageCodeView callback in
					// GetVerificationCode_Click.
					if(VerificationCodeID!=string.Empty)
					{
						SumbitPhoneNumber(coutrycode,phone_number,verification_code,VerificationCodeID);
					}
					else
					{
						UguiMessageBox.Show("Message","Please get the verification code first");
					}
				}
				else
				{
					UguiMessageBox.Show("Message","Please input the verification code");
				}
			}
			else
			{
				UguiMessageBox.Show("Message","Please input your cell phone number");
			}
		}
		else
		{
			UguiMessageBox.Show("Message","Please select country code");
		}

	}
	
	private void SumbitPhoneNumber(string coutrycode,string phone_number,string verification_code,string verification_codeid)
	{
		WWWForm form = new WWWForm();
		form.AddField("a","modifytel");
		form.AddField("VerificationCode",verification_code);
		form.AddField("VerificationId",verification_codeid);
		form.AddField("tel",phone_number);
		form.AddField("coutrycode",coutrycode);
		form.AddField("name",UserDataHelper.User_Name);
		WWW www = new WWW(GlobalClass.NetworkApi,form);
		UguiWaitingBox.Show("Submit...",www,(WWWResult)=>{
			UguiWaitingBox.Close();
			if(string.IsNullOrEmpty(WWWResult.error))
			{
				string[] temp=WWWResult.text.Split(new char[]{'*'});
				
				switch (temp[0])
				{
				case "1":
					// The cached number and the labels are updated only after the user presses OK
					// on the success message.
					UguiMessageBox.Show("Message",temp[1],UguiMessageButtonStyle.Ok,(MessageButton)=>{
						
						UserDataHelper.PhoneNumber=phone_number;
						ModifyPhoneNumberClose();
						SetUserInfromation();
					});
					break;
				case "-1":
					UguiMessageBox.Show("Message",temp[1]);
					break;
				}	
			}
			else
			{
				UguiMessageBox.Show("Message","Network connection error. Please try again");
			}
		});
	}
}
