/*
 * Builds a balances query for one account and copies the cash, buying-power and net-worth figures
 * from the XML reply onto that Account object. ReplaceTemplateTags puts the account number into
 * the template, and ProcessCompletedRequest then reads the currentBalances node and overwrites the
 * account's balance fields.
 */
using System;
using System.Xml;
using System.Net.Http;
using System.Security.Cryptography;
using System.Globalization;
using System.Security.Cryptography.X509Certificates;
using RalvaLia.Core;

namespace RalvaLia.DataProviders

{
	public class OLTXBalancesRequest : OLTXRequest
	{
		Account _acct;

		public OLTXBalancesRequest(Account acct)
		{
			_acct = acct;
		}

		override public void ReplaceTemplateTags()
		{
			base.ReplaceTemplateTags();
			ReplaceTag("ACCNUM", _acct.AccountNumber);
		}

		override public string BaseUrl
		{
			get => "https://oltx.dratefen.com/ftgw/fbc/ofaccounts/rest/BrokerageBalances";
		}
		override public string BaseTemplate
		{
			get
			{
				return "ACCOUNT=@ACCNUM@&amp;PRODUCT=ATP";
			}
		}
		
		override public void ProcessCompletedRequest()
		{
			// The timestamp is set before the reply is checked, so it changes even when the reply
			// is rejected below.
			_acct.AccountValueTimeStamp = DateTime.Now;
			XmlNode acctTypeNode = ResponseXml.SelectSingleNode("brokeragebalances/brokerageAccount");
			if ((acctTypeNode == null) || (acctTypeNode.ChildNodes.Count == 0))
				throw new Exception("Response XML does not contain any account information.");
			acctTypeNode = ResponseXml.SelectSingleNode("brokeragebalances/brokerageAccount/currentBalances");
			string availableCashString = GetNodeValue(acctTypeNode, "forCashTrades");
			// Each figure is reset to zero first and any parse error is swallowed, so a missing or
			// non-numeric value such as "N/A" leaves 0 rather than the previous balance.
			_acct.AvailableCash = 0;
			try
			{
				_acct.AvailableCash = double.Parse(availableCashString, CultureInfo.InvariantCulture);
			}
			catch
			{
			}
			string buyingPowerString = GetNodeValue(acctTypeNode, "totalCashAndMargin");
			_acct.BuyingPower = 0;
			try
			{
				_acct.BuyingPower = double.Parse(buyingPowerString, CultureInfo.InvariantCulture);
			}
			catch
			{
			}
			string netWorthString = GetNodeValue(acctTypeNode, "totalAcctValue");
			_acct.NetWorth = 0;
			try
			{
				_acct.NetWorth = double.Parse(netWorthString, CultureInfo.InvariantCulture);
			}
			catch
			{
			}
			_acct.AccountValue = _acct.NetWorth;
		}
	}
}
