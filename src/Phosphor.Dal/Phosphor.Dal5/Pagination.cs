using Phosphor.Global4;

namespace Phosphor.Dal5
{
    public class Pagination
    {
        private SqlHelper sqlhelper;
        public string html;
        public int loop_step = 5;
        public Pagination(SqlHelper sqlhelper) {
            this.sqlhelper = sqlhelper;
        }
        public void display(){
            html.Write();
        }
        public void loop_page(string temphtml,string curpageclass){
            int pagecount = sqlhelper.curpage / loop_step;
            if (sqlhelper.curpage % loop_step == 0)
            {
                pagecount--;
            }
            if (pagecount <= 0)
            {
                pagecount = 0;
            }
            pagecount = pagecount * loop_step + 1;
            int pagemax = pagecount + 4;
            if (pagemax > sqlhelper.totalpage)
            {
                pagemax = sqlhelper.totalpage;
            }
            for (int i = pagecount; i <= pagemax; i++)
            {
                html = html + temphtml.Replace("{curpage}", i.ToString()).Replace("{page_param}", sqlhelper.page_param.ToString()).Replace("{curpageclass}", (sqlhelper.curpage == i) ? ("class='" + curpageclass + "'") : "");
            }
        }
    }
}
