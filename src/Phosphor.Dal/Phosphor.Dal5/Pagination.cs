/*
 * Builds the numbered links of a pager from the page state of a SqlHelper. loop_page appends to
 * html one filled copy of a template for each page in the block of loop_step pages that contains
 * curpage, and display writes html out. The helper's curpage, totalpage and page_param are read as
 * they stand, so a paging query has to run first.
 */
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
            // Finds the block start: with loop_step 5 and curpage 7, 7/5 is 1, so firstpage
            // becomes 6 and lastpage 10. With curpage 5 the zero remainder lowers 1 to 0, giving
            // pages 1 to 5.
            int firstpage = sqlhelper.curpage / loop_step;
            if (sqlhelper.curpage % loop_step == 0)
            {
                firstpage--;
            }
            if (firstpage <= 0)
            {
                firstpage = 0;
            }
            firstpage = firstpage * loop_step + 1;
            int lastpage = firstpage + loop_step - 1;
            // Cutting lastpage to totalpage means that with totalpage 0 the loop adds nothing.
            if (lastpage > sqlhelper.totalpage)
            {
                lastpage = sqlhelper.totalpage;
            }
            for (int i = firstpage; i <= lastpage; i++)
            {
                // Replaces {curpage}, {page_param} and {curpageclass}; only the link for the
                // current page gets class='curpageclass value', all others get an empty string.
                html = html + temphtml.Replace("{curpage}", i.ToString()).Replace("{page_param}", sqlhelper.page_param.ToString()).Replace("{curpageclass}", (sqlhelper.curpage == i) ? ("class='" + curpageclass + "'") : "");
            }
        }
    }
}
